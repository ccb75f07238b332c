// Stand-in for Unity: UnityEngine.Input (keys, buttons, axes, mouse and touches set by the host), Touch, KeyCode, Screen.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysBefore = new HashSet<KeyCode>();
		static readonly HashSet<string> buttons = new HashSet<string>(), buttonsBefore = new HashSet<string>();
		static readonly bool[] mouse = new bool[3];
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Touch[] touches = new Touch[0];

		static Input() { Engine.PostFrame += Roll; }
		static void Roll()
		{
			keysBefore.Clear(); keysBefore.UnionWith(keys);
			buttonsBefore.Clear(); buttonsBefore.UnionWith(buttons);
		}

		public static Vector3 mousePosition { get; set; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static int touchCount => touches.Length;
		public static Touch GetTouch(int index) { return touches[index]; }

		public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
		public static void SetButton(string name, bool down) { if (down) buttons.Add(name); else buttons.Remove(name); }
		public static void SetMouseButton(int button, bool down) { mouse[button] = down; }
		public static void SetAxis(string name, float value) { axes[name] = value; }
		public static void SetTouches(params Touch[] current) { touches = current ?? new Touch[0]; }

		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !keysBefore.Contains(key); }
		public static bool GetButton(string name) { return buttons.Contains(name); }
		public static bool GetButtonDown(string name) { return buttons.Contains(name) && !buttonsBefore.Contains(name); }
		public static bool GetButtonUp(string name) { return !buttons.Contains(name) && buttonsBefore.Contains(name); }
		public static bool GetMouseButton(int button) { return mouse[button]; }
		/// <summary>
		/// An axis the host never set reads 0 here, whereas Unity throws an ArgumentException for
		/// an axis not set up in its input manager. The value also comes back exactly as set,
		/// without the smoothing Unity's GetAxis applies.
		/// </summary>
		public static float GetAxis(string name) { return axes.TryGetValue(name, out var v) ? v : 0f; }
		public static float GetAxisRaw(string name) { return GetAxis(name); }
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { None = 0, P = 112 }

	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static float dpi { get; set; } = 96f;
	}
}
