/*
 * Tests of the dialog stack and menu navigation, run on the one booted game: each test moves the
 * global flow with Menus, opens dialogs through GlobalSystem and runs frames with Engine before
 * reading BaseDialog.activeDialogues, the flow state and the selected button. The tests that open
 * dialogs call Menus.CloseAll in their finally block, so the next test finds no dialog left open.
 * The key-repeat test is timed by a Stopwatch rather than by frame counts, because the input code
 * it checks reads the wall clock.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using com.galrarex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// J4: dialogs and menu navigation.
[Collection("Game")]
public class DialogNavigationTests
{
	readonly GameFixture game;

	/// <summary>
	/// xUnit passes in the "Game" collection's single GameFixture, so the game has booted before
	/// any test here runs.
	/// </summary>
	public DialogNavigationTests(GameFixture game) { this.game = game; }

	[Fact]
	public void PauseDialogQuitAsksForConfirmationAndGoesToTheMap()
	{
		Menus.GoTo("GlobalMainMenu");
		var hud = new GameObject("HUD");
		hud.AddComponent<HideDuringDialog>();
		try
		{
			Menus.Frames(1);
			var pause = GlobalSystem.ShowDialog<PauseScreenSimplified>();
			// A second dialog of a type already open is refused and returns null, so the stack
			// keeps one pause screen.
			Assert.Null(GlobalSystem.ShowDialog<PauseScreenSimplified>());
			Menus.Frames(1);
			Assert.Equal(new BaseDialog[] { pause }, BaseDialog.activeDialogues);
			Assert.True(GlobalSystem.Instance.Paused);
			// A HideDuringDialog with its default hide type deactivates its object while the pause
			// screen is open.
			Assert.False(hud.activeSelf);
			Assert.Equal("QuitButton", Menus.Selected.name);

			Menus.Tap("B");
			var confirm = BaseDialog.activeDialogues.Last();
			Assert.Equal("ConfirmationDialog", confirm.name);
			Assert.Equal("Return to the map?\nCurrent progress will be lost!", confirm.editableTextLabel.text);
			Assert.Equal("YesButton", Menus.Selected.name);

			// Yes: the flow goes to the map, whose scene replaces the paused one.
			Menus.Tap("B");
			Assert.Equal("Map", Menus.FsmState);
			Assert.Equal("Map", SceneManager.GetActiveScene().name);
			Assert.Empty(BaseDialog.activeDialogues);
			Assert.False(GlobalSystem.Instance.Paused);
			// Unity's equality reports a destroyed object as null; the change to the Map scene
			// destroyed the HUD.
			Assert.True(hud == null);
		}
		finally
		{
			// This guard is needed because the HUD may already be gone when the scene changed.
			if (hud != null) Object.Destroy(hud);
			Menus.CloseAll();
		}
	}

	[Fact]
	public void CancelAndNavigateBackCloseTheNewestDialogFirst()
	{
		Menus.GoTo("GlobalMap");
		var tips = new GameObject("Tips");
		tips.AddComponent<HideDuringDialog>().hideType = HideDuringDialog.HideType.HIDE_FOR_MODAL_DIALOGS;
		bool pauseClosed = false;
		try
		{
			Menus.Frames(1);
			GlobalSystem.ShowDialog<PauseScreenSimplified>(() => pauseClosed = true);
			Menus.Frames(1);
			// The HIDE_FOR_MODAL_DIALOGS setting leaves the tips visible under the pause screen;
			// only the confirmation further on hides them.
			Assert.True(tips.activeSelf);

			// The pause screen's cancel asks to return to the map; a second modal replaces the first.
			Menus.Tap("A");
			Assert.Equal(new[] { "PauseScreenSimplified(Clone)", "ConfirmationDialog" }, Names());
			Assert.False(tips.activeSelf);
			GlobalSystem.ShowAlertDialog("Saved");
			Menus.Frames(2);
			Assert.Equal(new[] { "PauseScreenSimplified(Clone)", "AlertDialog(Clone)" }, Names());
			Assert.Equal("Saved", BaseDialog.activeDialogues[1].editableTextLabel.text);

			// A closes only the newest dialog, the alert, so the tips show again and the pause
			// screen's close callback has not run yet.
			Menus.Tap("A");
			Assert.Equal(new[] { "PauseScreenSimplified(Clone)" }, Names());
			Assert.True(tips.activeSelf);
			Assert.False(pauseClosed);

			// NavigateBack closes the pause screen, which runs its callback and ends the pause.
			GlobalSystem.NavigateBack();
			Menus.Frames(1);
			Assert.Empty(BaseDialog.activeDialogues);
			Assert.True(pauseClosed);
			Assert.False(GlobalSystem.Instance.Paused);

			// With no dialog open, NavigateBack moves the flow itself, here from the map back to
			// the main menu.
			GlobalSystem.NavigateBack();
			Assert.Equal("MainMenu", Menus.FsmState);
		}
		finally
		{
			Object.Destroy(tips);
			Menus.CloseAll();
		}
	}

	// A dialog opened as the last one closes takes over, and the closed one's pause ends.
	[Fact]
	public void ADialogOpenedWhileTheLastClosesTakesOverAndThePauseEnds()
	{
		Menus.GoTo("GlobalMainMenu");
		try
		{
			// The close callback opens an alert while the pause screen is closing, so the alert
			// becomes the only dialog.
			GlobalSystem.ShowDialog<PauseScreenSimplified>(() => GlobalSystem.ShowAlertDialog("Saved"));
			Menus.Frames(1);
			Menus.Tap("Pause");
			Assert.Equal(new[] { "AlertDialog(Clone)" }, Names());
			Assert.False(GlobalSystem.Instance.Paused);
		}
		finally
		{
			Menus.CloseAll();
		}
	}

	// Every confirmation refuses to open while one is open; its Yes does what it asked about.
	[Theory]
	[InlineData("ReturnToMenu", "Return to the main menu?\nCurrent progress will be lost!", "MainMenu")]
	[InlineData("ReturnToMap", "Return to the map?\nCurrent progress will be lost!", "Map")]
	[InlineData("ReturnToPreviousMenu", "Exit this dance round?", "MainMenu")]
	[InlineData("RestartDance", "Restart now?\nCurrent progress will be lost!", "CharacterSelect")]
	[InlineData("QuitApplication", "Quit the game?", "CharacterSelect")]
	public void ConfirmationOpensOnceAndYesDoesWhatItAsked(string action, string question, string flowState)
	{
		Menus.GoTo("GlobalMainMenu", "Next");
		Assert.Equal("CharacterSelect", Menus.FsmState);
		var actions = new System.Collections.Generic.Dictionary<string, Action>
		{
			["ReturnToMenu"] = () => GlobalSystem.ReturnToMenu(),
			["ReturnToMap"] = () => GlobalSystem.ReturnToMap(),
			["ReturnToPreviousMenu"] = () => GlobalSystem.ReturnToPreviousMenu(),
			["RestartDance"] = () => GlobalSystem.RestartDance(),
			["QuitApplication"] = () => GlobalSystem.QuitApplication(),
		};
		bool restarted = false;
		Action onRestart = () => restarted = true;
		GlobalSystem.OnRestart += onRestart;
		try
		{
			actions[action]();
			Menus.Frames(1);
			// Calling every action again, the first one included, must not stack a second
			// confirmation; Assert.Single checks this.
			foreach (var other in actions.Values) other();
			Menus.Frames(1);
			var dialog = Assert.Single(BaseDialog.activeDialogues);
			Assert.Equal(question, dialog.editableTextLabel.text);

			// B presses the selected Yes button.
			Menus.Tap("B");
			Assert.Empty(BaseDialog.activeDialogues);
			Assert.Equal(action == "RestartDance", restarted);
			// Engine.QuitRequested records the quit instead of exiting, and the finally block
			// resets it for later tests.
			Assert.Equal(action == "QuitApplication", Engine.QuitRequested);
			Assert.Equal(flowState, Menus.FsmState);
		}
		finally
		{
			Engine.QuitRequested = false;
			GlobalSystem.OnRestart -= onRestart;
			Menus.CloseAll();
		}
	}

	/// <summary>
	/// The names come in stack order, so the oldest dialog comes first.
	/// </summary>
	static string[] Names() { return BaseDialog.activeDialogues.Select(d => d.name).ToArray(); }

	// GamepadInput times its key repeat with the wall clock, so this test runs frames against a stopwatch.
	[Fact]
	public void HeldDirectionRepeatsAfterTheHoldDelay()
	{
		// A scene of its own holding the list and an event system.
		SceneManager.LoadScene("List");
		Menus.Frames(1);
		Menus.EnsureEventSystem();
		var root = new GameObject("List");
		var buttons = Enumerable.Range(0, 8).Select(i => Menus.Button(root.transform, "Item" + i)).ToList();
		UIUtils.MakeLinearNavigation(buttons, false, false, true);
		buttons[0].Select();
		int downs = 0;
		Action<PressedButton, int> count = (b, cid) => { if (b == PressedButton.Down) downs++; };
		GamepadInput.OnGamepadButtonPressed += count;
		try
		{
			var clock = Stopwatch.StartNew();
			Menus.Player.SetAxis("Vertical", -1);
			RunUntil(clock, 0.5);
			// At 0.5 s the hold delay has not yet passed, so only the first press has moved the
			// selection, from Item0 to Item1.
			Assert.Equal(1, downs);
			Assert.Same(buttons[1].gameObject, Menus.Selected);

			RunUntil(clock, 1.2);
			// Repeats depend on real time between frames, so the count is given as a range.
			Assert.InRange(downs, 3, 4);
			Menus.Player.SetAxis("Vertical", 0);
			int held = downs;
			RunUntil(clock, 1.5);
			Assert.Equal(held, downs);
			// Each down moves the selection one item from Item0; after four downs it rests on
			// Item4, well inside the eight buttons.
			Assert.Same(buttons[held].gameObject, Menus.Selected);
		}
		finally
		{
			GamepadInput.OnGamepadButtonPressed -= count;
			Menus.Player.SetAxis("Vertical", 0);
			Object.Destroy(root);
			Menus.Frames(1);
		}
	}

	// A hold helper for the first pad follows that pad's button alone, while the second pad presses too.
	[Fact]
	public void AHoldHelperForOnePadIgnoresTheOtherPad()
	{
		// This helper tracks B on pad 0 only; the presses of pad 1 below must not change IsHeld.
		var helper = new GamepadInputHoldHelper(PressedButton.B, 0);
		var other = Rewired.ReInput.players.GetPlayer(1);
		try
		{
			Menus.Player.Press("B");
			Menus.Frames(1);
			Assert.True(helper.IsHeld);
			other.Press("A");
			Menus.Frames(1);
			other.Release("A");
			Menus.Frames(1);
			Menus.Player.Release("B");
			Menus.Frames(1);
			Assert.False(helper.IsHeld);
		}
		finally
		{
			Menus.Player.Release("B");
			other.Release("A");
			helper.Dispose();
		}
	}

	static void RunUntil(Stopwatch clock, double seconds)
	{
		while (clock.Elapsed.TotalSeconds < seconds)
		{
			Engine.Step();
			// The sleep lets wall time pass between frames, so the number of steps depends on
			// elapsed time and not on a loop count.
			Thread.Sleep(5);
		}
	}
}
