using System.Linq;
using com.galrarex;
using UnityEngine;
using Xunit;

// J8: world map.
[Collection("Game")]
public class WorldMapTests : System.IDisposable
{
	public void Dispose() { SelectScenes.Restore(); }

	const TutorialFlag Seen = TutorialFlag.BASICS | TutorialFlag.BASICS_REWARD | TutorialFlag.MAP | TutorialFlag.SOLO_INTRO;

	// The Map scene as the flow loads it (GlobalMap, as the pause screen's return to the map sends).
	static MapView OpenMap(TutorialFlag flags)
	{
		var state = SelectScenes.NewGame(CharacterId.NOOGIE);
		state.tutorialFlags = flags;
		state.current.SetCharacterForPlayer(PlayerId.SINGLE, CharacterId.NOOGIE);
		Menus.GoTo("GlobalMap");
		Menus.Frames(3);
		return Object.FindObjectOfType<MapView>();
	}

	static MapViewLocationButton Button(MapView map, LocationId id)
	{
		return map.GetComponentsInChildren<MapViewLocationButton>().Single(b => b.id == id);
	}

	// The map focuses the unlocked Studio; submit opens the busking popup for its level, a solo
	// dance, Y turns practice on, submit goes on to the track panel and again confirms, and the flow
	// goes on to the dance.
	[Fact]
	public void ChosenLocationIsConfirmedIntoTheLevelConfig()
	{
		var map = OpenMap(Seen | TutorialFlag.BREAKDECK);
		var studio = Button(map, LocationId.STUDIO);
		Assert.Same(studio.gameObject, Menus.Selected);
		Assert.False(studio.lockedIcon.activeSelf);
		Assert.True(Button(map, LocationId.CORNER).lockedIcon.activeSelf);
		Assert.Equal("0", map.crowns.text);

		Menus.Tap("B");
		Menus.Frames(1);
		var popup = Object.FindObjectOfType<BuskingConfirmPopup>();
		var level = GameState.Get.currentLevelPlayConfig;
		Assert.Same(studio.levelPlayConfig, level);
		Assert.Equal(LocationId.STUDIO, level.locationId);
		Assert.Equal(CharacterId.NOOGIE, level.GetCharacterForPlayer(PlayerId.SINGLE));
		Assert.Equal(CharacterId.SCRIBBLES, level.opponentCharacterId);
		Assert.Equal(DanceMode.SOLO_FREESTYLE, level.danceMode);
		Assert.Equal("STUDIO", popup.editableTextLabel.text);
		Assert.StartsWith("Scribbles\n", popup.characterPin.characterName.text);
		Assert.True(popup.practiceModeButton.activeSelf);

		Menus.Tap("Y");
		Assert.Equal(DanceMode.PRACTICE, level.danceMode);
		Assert.False(popup.crowdImage.activeSelf);
		Menus.Tap("B");
		Engine.Run(0.5f);
		Assert.Equal(Flow.Map, Menus.FsmState);
		Menus.Tap("B");
		Assert.Equal(Flow.AfterMap, Menus.FsmState);
	}

	// A locked location only plays its refusal: no popup, no level. Backing out of an open popup
	// drops practice and gives the map its input back; cancel on the map goes back.
	[Fact]
	public void LockedLocationIsRefusedAndPopupBacksOut()
	{
		var map = OpenMap(Seen | TutorialFlag.BREAKDECK);
		Menus.Push("Horizontal", 1);
		Assert.Same(Button(map, LocationId.CORNER).gameObject, Menus.Selected);
		Menus.Tap("B");
		Menus.Frames(1);
		Assert.Null(Object.FindObjectOfType<BuskingConfirmPopup>());
		Assert.Equal(LocationId.NONE, GameState.Get.current.locationId);

		Menus.Push("Horizontal", -1);
		Menus.Tap("B");
		Menus.Frames(1);
		Assert.NotNull(Object.FindObjectOfType<BuskingConfirmPopup>());
		Menus.Tap("Y");
		Menus.Tap("A");
		Menus.Frames(1);
		Assert.Null(Object.FindObjectOfType<BuskingConfirmPopup>());
		Assert.Equal(DanceMode.SOLO_FREESTYLE, GameState.Get.currentLevelPlayConfig.danceMode);
		Assert.True(map.enabled);
		Assert.Equal(Flow.Map, Menus.FsmState);

		Menus.Tap("A");
		Assert.Equal(Flow.MainMenu, Menus.FsmState);
	}

	// On the first visit after the map tutorial, the breakdeck tutorial runs from its prefab: the
	// map ignores submit until its lesson is dismissed, and the flag is saved.
	[Fact]
	public void BreakdeckTutorialRunsOnceBeforeTheMapTakesInput()
	{
		var map = OpenMap(Seen);
		Assert.Equal(TutorialFlag.BREAKDECK, GameState.Get.tutorialFlags & TutorialFlag.BREAKDECK);
		Assert.NotNull(map.tutorial.GetComponentInChildren<Lesson>());
		Menus.Tap("B");
		Assert.Null(Object.FindObjectOfType<BuskingConfirmPopup>());

		Engine.Run(0.5f);
		Menus.Tap("B");
		Menus.Frames(1);
		Assert.True(map.tutorial == null);
		Assert.Same(Button(map, LocationId.STUDIO).gameObject, Menus.Selected);
		Menus.Tap("B");
		Menus.Frames(1);
		var popup = Object.FindObjectOfType<BuskingConfirmPopup>();
		Assert.NotNull(popup);
	}
}
