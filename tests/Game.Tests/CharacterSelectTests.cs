using com.galrarex;
using UnityEngine;
using Xunit;
using static com.galrarex.CharacterSelector;

// J7: character select.
[Collection("Game")]
public class CharacterSelectTests : System.IDisposable
{
	public void Dispose() { SelectScenes.Restore(); }

	// A new game's first select: the pad moves to Scribbles, a press held over is ignored, then the
	// pick is unlocked and taken for the single player and the flow goes on.
	[Fact]
	public void FirstCharacterPickedByPadStartsTheGame()
	{
		var state = SelectScenes.NewGame();
		var flow = SelectScenes.FlowAt(Flow.NewGame);
		var root = SelectScenes.Made(new GameObject("FirstCharacterSelect"));
		root.SetActive(false);
		var first = root.AddComponent<NewGameFirstCharacterSelect>();
		first.instructions = Menus.Child(root, "Instructions");
		var selector = SelectScenes.Selector(root, PlayerId.SINGLE, CharacterSelectorMode.ALL);
		root.SetActive(true);
		Menus.Frames(2);

		Menus.Push("Horizontal", 1);
		Menus.Tap("B");
		Assert.Equal(Flow.NewGame, flow.ActiveStateName);
		Assert.False(state.characters[CharacterId.SCRIBBLES].unlocked);

		Engine.Run(2f);
		Menus.Tap("B");
		var view = selector.characterView;
		Assert.Equal("SCRIBBLES", view.characterName.text);
		Assert.Equal(3f, view.characterStats.freezeStat.value);
		Assert.False(view.lockIcon.activeSelf);
		Assert.True(selector.ready.activeSelf);
		Assert.True(state.characters[CharacterId.SCRIBBLES].unlocked);
		Assert.Equal(CharacterId.SCRIBBLES, state.current.GetCharacterForPlayer(PlayerId.SINGLE));
		Assert.Equal(CharacterId.NOOGIE, state.current.opponentCharacterId);
		Assert.Equal(TutorialFlag.INTRO, state.tutorialFlags & TutorialFlag.INTRO);
		Assert.Equal(Flow.AfterNewGame, flow.ActiveStateName);
	}

	// In UNLOCKED mode a locked character is shown with its lock and recruit progress but not
	// stored, and the menu refuses to go on until an unlocked one is back in focus.
	[Fact]
	public void LockedCharacterIsShownButRefused()
	{
		var state = SelectScenes.NewGame(CharacterId.NOOGIE);
		var flow = SelectScenes.FlowAt(Flow.CharacterSelect);
		var root = SelectScenes.Made(new GameObject("CharacterSelect"));
		root.SetActive(false);
		root.AddComponent<CharacterSelectMenu>();
		var selector = SelectScenes.Selector(root, PlayerId.SINGLE, CharacterSelectorMode.UNLOCKED);
		root.SetActive(true);
		Menus.Frames(2);
		Assert.Equal(CharacterId.NOOGIE, state.currentLevelPlayConfig.GetCharacterForPlayer(PlayerId.SINGLE));

		Menus.Push("Horizontal", 1);
		var view = selector.characterView;
		Assert.Equal("SCRIBBLES", view.characterName.text);
		Assert.True(view.lockIcon.activeSelf);
		Assert.Equal("4", view.recruitBadge.recruitMaxLabel.text);
		Assert.True(view.recruitBadge.gameObject.activeSelf);
		Assert.False(selector.ValidSelection);
		Assert.Equal(CharacterId.NOOGIE, state.currentLevelPlayConfig.GetCharacterForPlayer(PlayerId.SINGLE));
		Menus.Tap("B");
		Assert.Equal(Flow.CharacterSelect, flow.ActiveStateName);

		Menus.Push("Horizontal", -1);
		Assert.False(view.lockIcon.activeSelf);
		Menus.Tap("B");
		Assert.Equal(Flow.Map, flow.ActiveStateName);
	}
}
