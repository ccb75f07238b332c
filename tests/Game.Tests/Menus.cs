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

	// Sends the global FSM's events one frame apart (the scenes its states load come in on the next frame),
	// then makes sure the loaded scene has an EventSystem.
	public static void GoTo(params string[] events)
	{
		foreach (var e in events)
		{
			GlobalSystem.Instance.GlobalFSM.SendEvent(e);
			Frames(1);
		}
		EnsureEventSystem();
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
