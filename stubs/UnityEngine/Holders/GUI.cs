// Stand-in for Unity: immediate-mode GUI (GUI, GUISkin, GUIStyle, RectOffset); headless, so nothing is drawn.
namespace UnityEngine
{
	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}

	public class GUIStyleState { public Color textColor = Color.black; }

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public TextAnchor alignment;
		public RectOffset border = new RectOffset();
		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			normal = new GUIStyleState { textColor = other.normal.textColor };
			alignment = other.alignment;
			border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
		}
	}

	public class GUISkin : ScriptableObject { public GUIStyle label = new GUIStyle(); }

	public static class GUI
	{
		public delegate void WindowFunction(int id);
		static GUISkin defaultSkin;
		public static GUISkin skin { get { return defaultSkin ??= ScriptableObject.CreateInstance<GUISkin>(); } set { defaultSkin = value; } }
		public static Color color = Color.white;
		// The window's contents are laid out by its function; with nothing to drag, the rect comes back unchanged.
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { func(id); return clientRect; }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void DragWindow(Rect position) { }
	}
}
