using System.Linq;
using com.galrarex;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Shared helpers for the menu tests (J4, J5, J6): pad presses through the Rewired stand-in, UI objects a scene holds, clean-up.
public static class Menus
{
	public static Player Player => ReInput.players.GetPlayer(0);

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++) Engine.Step();
	}

	// A button press as the pad gives it: down for a frame, then up.
	public static void Tap(string action)
	{
		Player.Press(action);
		Frames(1);
		Player.Release(action);
		Frames(1);
	}

	// A stick or D-pad push on "Horizontal" or "Vertical", then back to centre.
	public static void Push(string axis, float value)
	{
		Player.SetAxis(axis, value);
		Frames(1);
		Player.SetAxis(axis, 0);
		Frames(1);
	}

	public static string FsmState => GlobalSystem.Instance.GlobalFSM.ActiveStateName;

	// Sends the global FSM's events one frame apart (the scenes its states load come in on the next frame).
	public static void GoTo(params string[] events)
	{
		foreach (var e in events)
		{
			GlobalSystem.Instance.GlobalFSM.SendEvent(e);
			Frames(1);
		}
	}

	public static GameObject Selected => EventSystem.current.currentSelectedGameObject;

	public static EventSystem EnsureEventSystem()
	{
		var current = EventSystem.current;
		return current != null ? current : new GameObject("EventSystem").AddComponent<EventSystem>();
	}

	// A button with a TextMeshPro label under it, as the menus' select handlers expect.
	public static Button Button(Transform parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		var label = new GameObject("Label");
		label.transform.SetParent(go.transform, false);
		label.AddComponent<TextMeshProUGUI>().text = name;
		return go.AddComponent<Button>();
	}

	// What the MainMenu scene holds: the menu, its button group, the video and its cover, the focus helper.
	public static MainMenu BuildMainMenu()
	{
		EnsureEventSystem();
		var root = new GameObject("MainMenu");
		root.SetActive(false);
		var menu = root.AddComponent<MainMenu>();
		var group = new GameObject("Buttons");
		group.transform.SetParent(root.transform, false);
		menu.storyButton = Button(group.transform, "Story");
		menu.multiplayerButton = Button(group.transform, "Multiplayer");
		menu.optionsButton = Button(group.transform, "Options");
		menu.extrasButton = Button(group.transform, "Extras");
		menu.videoPlayer = Child(root, "Video").AddComponent<MultiplatformVideoPlayer>();
		menu.background = Child(root, "Background").AddComponent<Image>();
		menu.videoFallback = Child(root, "VideoFallback");
		menu.focusHelper = root.AddComponent<GamepadFocusHelper>();
		root.SetActive(true);
		return menu;
	}

	// What the Extras scene holds: the top menu (with its focus helper) and its three buttons wired to the
	// menu, the three sub-menus, the button template, the description panel, and the ExtrasMenu itself.
	public static ExtrasMenu BuildExtras()
	{
		EnsureEventSystem();
		var root = new GameObject("Extras");
		root.SetActive(false);
		var top = Child(root, "Top");
		top.AddComponent<GamepadFocusHelper>();
		var buttons = new[] { "TutorialButton", "PracticeButton", "CutsceneButton" }.Select(n => Button(top.transform, n)).ToArray();
		var cutscenes = Child(root, "Cutscenes").AddComponent<MenuGroup>();
		var template = Button(root.transform, "ButtonTemplate");
		template.gameObject.SetActive(false);
		var descriptions = Child(root, "Descriptions");
		var label = Child(descriptions, "Label");
		label.AddComponent<FxTypeIn>();
		var extras = Child(root, "Controller").AddComponent<ExtrasMenu>();
		extras.topMenu = top.AddComponent<MenuGroup>();
		extras.cutscenesMenu = cutscenes;
		extras.characterSelectMenu = Child(root, "CharacterSelect").AddComponent<MenuGroup>();
		extras.trackSelectMenu = Child(root, "TrackSelect").AddComponent<MenuGroup>();
		extras.buttonPrefabSource = template;
		extras.descriptionsContainer = descriptions;
		extras.descriptionLabel = label.AddComponent<TextMeshProUGUI>();
		buttons[0].onClick.AddListener(extras.OnTutorialPress);
		buttons[1].onClick.AddListener(extras.OnPracticePress);
		buttons[2].onClick.AddListener(extras.OnCutscenePress);
		root.SetActive(true);
		return extras;
	}

	// What the Credits scene holds: the view (a short scroll) over its scroller.
	public static CreditsView BuildCredits()
	{
		EnsureEventSystem();
		var root = new GameObject("Credits");
		root.SetActive(false);
		root.AddComponent<CanvasGroup>();
		var credits = root.AddComponent<CreditsView>();
		credits.initialPause = 0.5f;
		credits.totalScrollDurationSec = 2;
		credits.endDelayBeforeClosing = 0.5f;
		credits.scroller = Child(root, "Scroll").AddComponent<ScrollRect>();
		root.SetActive(true);
		return credits;
	}

	public static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	// Closes what a test left open: dialogs, paused time.
	public static void CloseAll()
	{
		foreach (var d in BaseDialog.activeDialogues.ToArray())
			if (d != null) Object.Destroy(d.gameObject);
		Frames(1);
		BaseDialog.activeDialogues.Clear();
		Time.timeScale = 1;
	}
}
