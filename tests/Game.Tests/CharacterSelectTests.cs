using com.galrarex;
using UnityEngine;
using Xunit;
using static com.galrarex.CharacterSelector;

// J7: character select.
[Collection("Game")]
public class CharacterSelectTests : System.IDisposable
{
	public void Dispose() { SelectScenes.Restore(); }

	// The main menu's story button, the basics not done, starts a new game at the first select: the pad
	// moves to Scribbles, a press held over is ignored, then the pick is unlocked and taken for the
	// single player and the flow goes on.
	[Fact]
	public void FirstCharacterPickedByPadStartsTheGame()
	{
		var state = SelectScenes.NewGame();
		Menus.GoTo("GlobalMainMenu");
		Menus.Frames(1);
		Menus.Tap("B");
		Menus.Frames(2);
		Assert.Equal(Flow.NewGame, Menus.FsmState);
		var selector = Object.FindObjectOfType<CharacterSelector>();

		Menus.Push("Horizontal", 1);
		Menus.Tap("B");
		Assert.Equal(Flow.NewGame, Menus.FsmState);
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
		Assert.Equal(Flow.AfterNewGame, Menus.FsmState);
	}

	// Once the basics are done the story button leads to the select of the unlocked characters: a
	// locked one is shown with its lock and recruit progress but not stored, and the menu refuses to
	// go on until an unlocked one is back in focus.
	[Fact]
	public void LockedCharacterIsShownButRefused()
	{
		var state = SelectScenes.NewGame(CharacterId.NOOGIE);
		state.tutorialFlags = TutorialFlag.BASICS;
		Menus.GoTo("GlobalMainMenu");
		Menus.Frames(1);
		Menus.Tap("B");
		Menus.Frames(2);
		Assert.Equal(Flow.CharacterSelect, Menus.FsmState);
		var selector = Object.FindObjectOfType<CharacterSelector>();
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
		Assert.Equal(Flow.CharacterSelect, Menus.FsmState);

		Menus.Push("Horizontal", -1);
		Assert.False(view.lockIcon.activeSelf);
		Menus.Tap("B");
		Assert.Equal(Flow.Map, Menus.FsmState);
	}
}
