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
		GameState.Get.tutorialFlags &= ~TutorialFlag.BASICS;
		MainMenu menu = null;
		Engine.SceneBuilders["MainMenu"] = scene => menu = Menus.BuildMainMenu();
		var splash = BuildSplash();
		try
		{
			Menus.Frames(2);
			Assert.False(splash.loadingText.gameObject.activeSelf);
			Menus.Tap("Y");
			Assert.True(splash.loadingText.gameObject.activeSelf);
			Menus.Frames(3);
			Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
			Assert.True(splash == null);
			Menus.Frames(1);
			Assert.Same(menu.storyButton.gameObject, Menus.Selected);
			Assert.False(menu.multiplayerButton.interactable);
			Assert.False(menu.extrasButton.gameObject.activeSelf);

			Menus.Tap("B");
			Assert.Equal("NewGame", Menus.FsmState);
		}
		finally
		{
			GameState.Get.tutorialFlags = flags;
			Engine.SceneBuilders.Remove("MainMenu");
			if (splash != null) Object.Destroy(splash.gameObject);
			if (menu != null) Object.Destroy(menu.gameObject);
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
		GameState.Get.tutorialFlags = tutorialDone ? flags | TutorialFlag.BASICS : flags & ~TutorialFlag.BASICS;
		MainMenu menu = null;
		Engine.SceneBuilders["MainMenu"] = scene => menu = Menus.BuildMainMenu();
		try
		{
			Menus.GoTo("GlobalMainMenu");
			Menus.Frames(1);
			for (int i = 0; i < downs; i++) Menus.Push("Vertical", -1);
			Menus.Tap("B");
			Assert.Equal(flowState, Menus.FsmState);
		}
		finally
		{
			GameState.Get.tutorialFlags = flags;
			Engine.SceneBuilders.Remove("MainMenu");
			if (menu != null) Object.Destroy(menu.gameObject);
			Menus.Frames(1);
		}
	}

	[Fact]
	public void CreditsScrollFastForwardWhileSubmitIsHeldThenGoOn()
	{
		CreditsView credits = null;
		Engine.SceneBuilders["Credits"] = scene =>
		{
			var root = new GameObject("Credits");
			root.SetActive(false);
			root.AddComponent<CanvasGroup>();
			credits = root.AddComponent<CreditsView>();
			credits.initialPause = 0.5f;
			credits.totalScrollDurationSec = 2;
			credits.endDelayBeforeClosing = 0.5f;
			credits.scroller = Menus.Child(root, "Scroll").AddComponent<ScrollRect>();
			root.SetActive(true);
		};
		Menus.GoTo("GlobalCredits");
		try
		{
			Engine.Run(1f);
			float before = credits.scroller.verticalNormalizedPosition;
			Assert.InRange(before, 0.1f, 0.4f);
			Menus.Player.Press("B");
			Menus.Frames(7);
			Assert.Equal(credits.fastForwardFactor, Time.timeScale);
			Menus.Player.Release("B");
			Menus.Frames(1);
			Assert.Equal(1, Time.timeScale);
			Assert.InRange(credits.scroller.verticalNormalizedPosition - before, 0.4f, 0.6f);

			// Cancel skips to the end of the scroll; the fade-out then goes on with Next.
			Menus.Tap("A");
			Assert.Equal(1, credits.scroller.verticalNormalizedPosition);
			Assert.Equal("Credits", Menus.FsmState);
			Engine.Run(0.6f);
			Assert.Equal("MainMenu", Menus.FsmState);
			Assert.True(credits == null);
		}
		finally
		{
			Engine.SceneBuilders.Remove("Credits");
			if (credits != null) Object.Destroy(credits.gameObject);
			Menus.Frames(1);
			Time.timeScale = 1;
		}
	}

	[Fact]
	public void ExtrasCancelStepsBackAndACutsceneReplayReturnsToTheList()
	{
		ExtrasMenu extras = null;
		Engine.SceneBuilders["Extras"] = scene => extras = BuildExtras();
		try
		{
			Menus.GoTo("GlobalMainMenu", "Extras");
			Assert.Equal("Extras", Menus.FsmState);
			OpenCutscenes(extras);
			Menus.Tap("A");
			Assert.Equal(new[] { extras.topMenu }, extras.menuStack.ToArray());
			Assert.False(extras.cutscenesMenu.gameObject.activeSelf);
			Menus.Tap("A");
			Assert.Equal("MainMenu", Menus.FsmState);

			Menus.GoTo("Extras");
			OpenCutscenes(extras);
			var buttons = extras.cutscenesMenu.GetComponentsInChildren<Button>();
			Assert.Equal("Location/INTRO", buttons.First().name);
			Assert.Equal("Credits", buttons.Last().name);
			ExecuteEvents.Execute(buttons.First().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
			Assert.Equal("Cutscene", Menus.FsmState);
			Menus.Frames(1);
			Assert.Equal("StoryIntro", SceneManager.GetActiveScene().name);

			// The cutscene ends with Next: the extras come back with the cutscene list open.
			Menus.GoTo("Next");
			Engine.Run(0.6f);
			Assert.Equal("Extras", Menus.FsmState);
			Assert.Same(extras.cutscenesMenu, extras.menuStack.Peek());
			Assert.True(extras.cutscenesMenu.gameObject.activeSelf);
		}
		finally
		{
			Engine.SceneBuilders.Remove("Extras");
			if (extras != null) Object.Destroy(extras.transform.parent.gameObject);
			Menus.Frames(1);
		}
	}

	// Pad input counts half a second after the screen opens; the top menu's focus helper brings the pad back
	// from the hidden cutscene list, which took the selection when it was built.
	static void OpenCutscenes(ExtrasMenu extras)
	{
		Engine.Run(0.6f);
		Menus.Push("Vertical", -1);
		Menus.Push("Vertical", -1);
		Assert.Equal("CutsceneButton", Menus.Selected.name);
		Menus.Tap("B");
		Assert.Equal(new[] { extras.cutscenesMenu, extras.topMenu }, extras.menuStack.ToArray());
		Assert.True(extras.cutscenesMenu.gameObject.activeSelf);
	}

	// What the Extras scene holds: the top menu (with its focus helper) and its three buttons wired to the
	// menu, the three sub-menus, the button template, the description panel, and the ExtrasMenu itself.
	static ExtrasMenu BuildExtras()
	{
		Menus.EnsureEventSystem();
		var root = new GameObject("Extras");
		root.SetActive(false);
		var top = Menus.Child(root, "Top");
		top.AddComponent<GamepadFocusHelper>();
		var buttons = new[] { "TutorialButton", "PracticeButton", "CutsceneButton" }.Select(n => Menus.Button(top.transform, n)).ToArray();
		var cutscenes = Menus.Child(root, "Cutscenes").AddComponent<MenuGroup>();
		var template = Menus.Button(root.transform, "ButtonTemplate");
		template.gameObject.SetActive(false);
		var descriptions = Menus.Child(root, "Descriptions");
		var label = Menus.Child(descriptions, "Label");
		label.AddComponent<FxTypeIn>();
		var extras = Menus.Child(root, "Controller").AddComponent<ExtrasMenu>();
		extras.topMenu = top.AddComponent<MenuGroup>();
		extras.cutscenesMenu = cutscenes;
		extras.characterSelectMenu = Menus.Child(root, "CharacterSelect").AddComponent<MenuGroup>();
		extras.trackSelectMenu = Menus.Child(root, "TrackSelect").AddComponent<MenuGroup>();
		extras.buttonPrefabSource = template;
		extras.descriptionsContainer = descriptions;
		extras.descriptionLabel = label.AddComponent<TextMeshProUGUI>();
		buttons[0].onClick.AddListener(extras.OnTutorialPress);
		buttons[1].onClick.AddListener(extras.OnPracticePress);
		buttons[2].onClick.AddListener(extras.OnCutscenePress);
		root.SetActive(true);
		return extras;
	}

	static SplashMenu BuildSplash()
	{
		var root = new GameObject("Splash");
		root.SetActive(false);
		var splash = root.AddComponent<SplashMenu>();
		splash.inputInstruction = Menus.Button(root.transform, "PressAnyButton");
		splash.inputInstructionText = splash.inputInstruction.GetComponentInChildren<TextMeshProUGUI>(true);
		splash.loadingText = Menus.Child(root, "Loading").AddComponent<TextMeshProUGUI>();
		splash.needleDropClip = Resources.Load<AudioClip>("Audio/NeedleDrop");
		splash.recordCrackleLoop = Resources.Load<AudioClip>("Audio/RecordCrackle");
		root.SetActive(true);
		return splash;
	}
}
