/*
 * Drives the menu scenes through the global flow: each test sends GlobalFSM events with the Menus
 * helpers, presses pad actions on the Rewired player, then checks the active scene, the FSM state
 * and the selected UI object. State the tests change globally (tutorial flags, time scale, a
 * scene-load listener, a hand-built splash) is put back in finally blocks, so the next test in the
 * "Game" collection starts from the same ground.
 */
using System.Linq;
using com.galrarex;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// J5: title, main menu, extras and credits.
[Collection("Game")]
public class MenuScreensTests
{
	readonly GameFixture game;

	public MenuScreensTests(GameFixture game) { this.game = game; }

	[Fact]
	public void SplashGoesToTheMainMenuOnAPressWhoseStoryButtonStartsANewGame()
	{
		Menus.GoTo("GlobalMainMenu");
		var flags = GameState.Get.tutorialFlags;
		// Clearing BASICS makes the menu treat the save as new: multiplayer locked and extras
		// hidden, as checked below.
		GameState.Get.tutorialFlags &= ~TutorialFlag.BASICS;
		var splash = BuildSplash();
		try
		{
			Menus.Frames(2);
			Assert.False(splash.loadingText.gameObject.activeSelf);
			Menus.Tap("Y");
			Assert.True(splash.loadingText.gameObject.activeSelf);
			Menus.Frames(3);
			Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
			// Unity's overloaded == reports a destroyed object as null, so this checks the splash
			// went away with the scene change.
			Assert.True(splash == null);
			Menus.Frames(1);
			var menu = Object.FindObjectOfType<MainMenu>();
			Assert.Same(menu.storyButton.gameObject, Menus.Selected);
			Assert.False(menu.multiplayerButton.interactable);
			Assert.False(menu.extrasButton.gameObject.activeSelf);

			Menus.Tap("B");
			Assert.Equal("NewGame", Menus.FsmState);
		}
		finally
		{
			GameState.Get.tutorialFlags = flags;
			// The splash is destroyed by hand only when the test failed before the main menu
			// replaced it.
			if (splash != null) Object.Destroy(splash.gameObject);
			Menus.Frames(1);
		}
	}

	// New game: multiplayer is locked and extras hidden; afterwards the story button goes on with Next.
	[Theory]
	[InlineData(false, 1, "MainMenu")]
	[InlineData(true, 0, "CharacterSelect")]
	[InlineData(true, 3, "Extras")]
	public void MainMenuButtonsSendTheirFlowEvents(bool tutorialDone, int downs, string flowState)
	{
		var flags = GameState.Get.tutorialFlags;
		// Rows traced against BuildMainMenu's order Story, Multiplayer, Options, Extras: done with
		// 0 downs submits Story (CharacterSelect), done with 3 downs reaches Extras, and a new
		// save's single down leaves the flow on MainMenu.
		GameState.Get.tutorialFlags = tutorialDone ? flags | TutorialFlag.BASICS : flags & ~TutorialFlag.BASICS;
		try
		{
			Menus.GoTo("GlobalMainMenu");
			Menus.Frames(1);
			// Each Push takes two frames, pushing and then recentring, so every push counts as one
			// step.
			for (int i = 0; i < downs; i++) Menus.Push("Vertical", -1);
			Menus.Tap("B");
			Assert.Equal(flowState, Menus.FsmState);
		}
		finally
		{
			GameState.Get.tutorialFlags = flags;
			Menus.Frames(1);
		}
	}

	[Fact]
	public void CreditsScrollFastForwardWhileSubmitIsHeldThenGoOn()
	{
		Menus.GoTo("GlobalCredits");
		var credits = Object.FindObjectOfType<CreditsView>();
		try
		{
			Engine.Run(1f);
			// After one second, BuildCredits' half-second pause and two-second scroll put the
			// position within this range.
			float before = credits.scroller.verticalNormalizedPosition;
			Assert.InRange(before, 0.1f, 0.4f);
			Menus.Player.Press("B");
			Menus.Frames(7);
			Assert.Equal(credits.fastForwardFactor, Time.timeScale);
			Menus.Player.Release("B");
			Menus.Frames(1);
			Assert.Equal(1, Time.timeScale);
			// The frames held at the fast-forward scale move the scroll this much further.
			Assert.InRange(credits.scroller.verticalNormalizedPosition - before, 0.4f, 0.6f);

			// Cancel skips to the end of the scroll; the fade-out then goes on with Next.
			Menus.Tap("A");
			Assert.Equal(1, credits.scroller.verticalNormalizedPosition);
			Assert.Equal("Credits", Menus.FsmState);
			Engine.Run(0.6f);
			Assert.Equal("MainMenu", Menus.FsmState);
			Assert.True(credits == null);
			// The view's hold helper no longer listens once the view is gone.
			var listeners = (System.Delegate)typeof(GamepadInput).GetField("OnGamepadButtonStateChange",
				System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
			Assert.DoesNotContain(listeners.GetInvocationList(), d => d.Target is GamepadInputHoldHelper);
		}
		finally
		{
			// Time.timeScale is global, so it is reset even when an assertion fails mid-hold.
			Time.timeScale = 1;
		}
	}

	[Fact]
	public void ExtrasCancelStepsBackAndACutsceneReplayReturnsToTheList()
	{
		Menus.GoTo("GlobalMainMenu", "Extras");
		Assert.Equal("Extras", Menus.FsmState);
		var extras = Object.FindObjectOfType<ExtrasMenu>();
		{
			OpenCutscenes(extras);
			Menus.Tap("A");
			// Stack.ToArray lists the top first; one cancel pops the cutscene list and hides it.
			Assert.Equal(new[] { extras.topMenu }, extras.menuStack.ToArray());
			Assert.False(extras.cutscenesMenu.gameObject.activeSelf);
			Menus.Tap("A");
			Assert.Equal("MainMenu", Menus.FsmState);

			Menus.GoTo("Extras");
			// Going to Extras again builds a new scene, so the old reference no longer points at
			// the live menu.
			extras = Object.FindObjectOfType<ExtrasMenu>();
			OpenCutscenes(extras);
			var buttons = extras.cutscenesMenu.GetComponentsInChildren<Button>();
			Assert.Equal("Location/INTRO", buttons.First().name);
			Assert.Equal("Credits", buttons.Last().name);
			// A pointer click is sent straight to the button, not through the pad selection.
			ExecuteEvents.Execute(buttons.First().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
			Assert.Equal("Cutscene", Menus.FsmState);
			Menus.Frames(1);
			Assert.Equal("StoryIntro", SceneManager.GetActiveScene().name);

			// The cutscene ends with Next: the extras come back with the cutscene list open.
			Menus.GoTo("Next");
			Engine.Run(0.6f);
			Assert.Equal("Extras", Menus.FsmState);
			// Peek returns the stack's top, so the cutscene list is back in front.
			Assert.Same(extras.cutscenesMenu, extras.menuStack.Peek());
			Assert.True(extras.cutscenesMenu.gameObject.activeSelf);
		}
	}

	// Pad input counts half a second after the screen opens; the top menu's focus helper brings the pad back
	// from the hidden cutscene list, which took the selection when it was built.
	static void OpenCutscenes(ExtrasMenu extras)
	{
		// 0.6 seconds gets past the half-second delay before pad input counts.
		Engine.Run(0.6f);
		Menus.Push("Vertical", -1);
		Menus.Push("Vertical", -1);
		// Two downs from TutorialButton land on the third top-menu button.
		Assert.Equal("CutsceneButton", Menus.Selected.name);
		Menus.Tap("B");
		Assert.Equal(new[] { extras.cutscenesMenu, extras.topMenu }, extras.menuStack.ToArray());
		Assert.True(extras.cutscenesMenu.gameObject.activeSelf);
	}

	// The splash's button and a pad press both proceed: the main menu loads once.
	[Fact]
	public void SplashLoadsTheMainMenuOnceWhenItsButtonAndAPadPressBothProceed()
	{
		Menus.GoTo("GlobalMainMenu");
		var splash = BuildSplash();
		int loads = 0;
		// Only loads of MainMenu are counted, so other scenes the flow brings in do not change the
		// tally.
		System.Action<Scene, LoadSceneMode> loaded = (scene, mode) => { if (scene.name == "MainMenu") loads++; };
		SceneManager.sceneLoaded += loaded;
		try
		{
			Menus.Frames(2);
			splash.Proceed();
			Menus.Tap("Y");
			Menus.Frames(3);
			Assert.Equal(1, loads);
		}
		finally
		{
			SceneManager.sceneLoaded -= loaded;
			if (splash != null) Object.Destroy(splash.gameObject);
			Menus.Frames(1);
		}
	}

	static SplashMenu BuildSplash()
	{
		var root = new GameObject("Splash");
		// Components added to an inactive object do not start until it is activated, so every
		// field is set before SplashMenu runs.
		root.SetActive(false);
		var splash = root.AddComponent<SplashMenu>();
		splash.inputInstruction = Menus.Button(root.transform, "PressAnyButton");
		// Passing true also finds the label when it is inactive.
		splash.inputInstructionText = splash.inputInstruction.GetComponentInChildren<TextMeshProUGUI>(true);
		splash.loadingText = Menus.Child(root, "Loading").AddComponent<TextMeshProUGUI>();
		splash.needleDropClip = Resources.Load<AudioClip>("Audio/NeedleDrop");
		splash.recordCrackleLoop = Resources.Load<AudioClip>("Audio/RecordCrackle");
		root.SetActive(true);
		return splash;
	}
}
