using System.Linq;
using com.galrarex;
using Rewired;
using SonicBloom.Koreo;
using UnityEngine;
using Xunit;

// J9: track select and the local multiplayer menu.
[Collection("Game")]
public class TrackSelectTests : System.IDisposable
{
	public void Dispose() { SelectScenes.Restore(); }

	static void Tap(int player, string action)
	{
		var pad = ReInput.players.GetPlayer(player);
		pad.Press(action);
		Menus.Frames(1);
		pad.Release(action);
		Menus.Frames(1);
	}

	// From the main menu the story button leads through the character select to the map; at the Studio
	// the popup's track panel lists its enabled routines, the pad moves the focus to the next one, which
	// becomes the play's routine and shows its rank in stars, and that routine is the one danced.
	[Fact]
	public void TheRoutinePickedOnTheMapsPopupIsTheOneDanced()
	{
		var state = SelectScenes.NewGame(CharacterId.NOOGIE);
		state.tutorialFlags = TutorialFlag.BASICS | TutorialFlag.BASICS_REWARD | TutorialFlag.MAP | TutorialFlag.SOLO_INTRO | TutorialFlag.BREAKDECK;
		var routines = GameData.Get.GetLocationConfig(LocationId.STUDIO).routines.Where(r => r.enabled).ToList();
		state.ProcessRewards(new Reward[] { new NewRankReward(routines[1].id, RoutineRank.THREECROWNS) });
		DanceScene dance = null;
		Engine.SceneBuilders["DanceSoloFreestyle"] = scene => dance = DanceScene.Make<SoloFreestyleDance>(null);
		try
		{
			Menus.GoTo("GlobalMainMenu");
			Menus.Frames(1);
			Menus.Tap("B");
			Menus.Frames(2);
			Menus.Tap("B");
			Menus.Frames(3);
			Assert.Equal(Flow.Map, Menus.FsmState);
			// The rank unlocked the Corner, which the map focuses; the pad goes back to the Studio.
			Menus.Push("Horizontal", -1);
			Menus.Tap("B");
			Menus.Frames(1);
			Menus.Tap("B");
			Engine.Run(0.5f);
			var items = Object.FindObjectOfType<SinglePlayerTrackSelect>().routineContainer.GetComponentsInChildren<SinglePlayerTrackSelectItem>();
			Assert.Equal(routines.Select(r => r.routineName), items.Select(i => i.name));
			Assert.Same(routines[0], state.current.routine);

			Menus.Push("Horizontal", 1);
			Engine.Run(0.5f);
			Assert.Same(routines[1], state.current.routine);
			Assert.Equal(routines[1].routineName.ToUpper(), items[1].titleText.text);
			Assert.True(items[1].titleText.gameObject.activeSelf);
			Assert.False(items[0].titleText.gameObject.activeSelf);
			var stars = items[1].stars.GetComponentsInChildren<UnityEngine.UI.Image>();
			Assert.Equal(3, stars.Count(s => s.color == items[1].stars.achievedColor));

			Menus.Tap("B");
			Assert.Equal(Flow.AfterMap, Menus.FsmState);
			Menus.GoTo("Next");
			DanceScene.RunUntil(() => dance != null && Koreographer.Instance.GetNumLoadedKoreography() > 0, 4f);
			Assert.Same(routines[1].koreography, Koreographer.Instance.GetKoreographyAtIndex(0));
		}
		finally
		{
			Engine.SceneBuilders.Remove("DanceSoloFreestyle");
			dance?.Dispose();
		}
	}

	// The multiplayer menu with both players' picks made by their own pads (player 2's push also moves
	// player 1, who takes every pad) and readied, standing on the track panel.
	static MultiplayerMenu ReadyBothPlayers(LevelPlayConfig level)
	{
		Menus.GoTo("GlobalMainMenu", "Multiplayer");
		var menu = Object.FindObjectOfType<MultiplayerMenu>();
		Engine.Run(0.5f);
		Assert.Equal(CharacterId.SCRIBBLES, level.GetCharacterForPlayer(PlayerId.P1));
		Assert.Equal(CharacterId.NOOGIE, level.GetCharacterForPlayer(PlayerId.P2));
		ReInput.players.GetPlayer(2).SetAxis("Horizontal", 1);
		Menus.Frames(1);
		ReInput.players.GetPlayer(2).SetAxis("Horizontal", 0);
		Tap(0, "B");
		Tap(2, "B");
		Assert.True(menu.panels[0].activeSelf);
		Engine.Run(0.5f);
		Tap(0, "B");
		Engine.Run(0.5f);
		Assert.True(menu.panels[1].activeSelf);
		return menu;
	}

	// Both players pick characters and, moving right in the track grid, the second track; the confirmation shows them and the battle starts.
	[Fact]
	public void TwoPlayersPickCharactersAndTrackForABattle()
	{
		var state = SelectScenes.NewGame(CharacterId.NOOGIE);
		var level = state.currentLevelPlayConfig;
		var menu = ReadyBothPlayers(level);
		Menus.Push("Horizontal", 1);
		Tap(0, "B");
		var routine = GameData.Get.GetLocationConfig(LocationId.STUDIO).routines[1];
		Assert.Same(routine, level.routine);
		Assert.Equal(LocationId.STUDIO, level.locationId);
		Assert.True(menu.panels[2].activeSelf);
		Assert.Equal(routine.routineName, menu.panels[2].GetComponent<MultiplayerConfirmation>().TrackName.text);

		Engine.Run(0.5f);
		Tap(0, "B");
		Assert.Equal(CharacterId.NOOGIE, level.GetCharacterForPlayer(PlayerId.P1));
		Assert.Equal(CharacterId.SCRIBBLES, level.GetCharacterForPlayer(PlayerId.P2));
		Assert.Equal(DanceMode.FLOOR_BATTLE, level.danceMode);
		Assert.Equal(Flow.AfterMultiplayer, Menus.FsmState);
	}

	// The track below the first is of a locked location: it is refused and keeps the track panel;
	// cancel steps back to the characters, clearing the readies, and cancel again leaves the menu.
	[Fact]
	public void LockedTrackIsRefusedAndCancelStepsBack()
	{
		var state = SelectScenes.NewGame(CharacterId.NOOGIE);
		var menu = ReadyBothPlayers(state.currentLevelPlayConfig);
		// Three tracks a row: the studio's, then the locked ones.
		var locked = menu.trackSelect.GetComponentsInChildren<MultiPlayerTrackSelectItem>()[3];
		Assert.True(locked.locked);
		Assert.Equal("???", locked.label.text);
		Menus.Push("Vertical", -1);
		Assert.Same(locked.gameObject, Menus.Selected);
		Tap(0, "B");
		Assert.Null(state.current.routine);
		Assert.True(menu.panels[1].activeSelf);

		Engine.Run(0.5f);
		Tap(0, "A");
		Assert.True(menu.panels[0].activeSelf);
		Engine.Run(0.5f);
		Tap(0, "A");
		Assert.Equal(Flow.MainMenu, Menus.FsmState);
	}
}
