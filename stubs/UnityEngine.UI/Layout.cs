// Stand-in for Unity UI: layout interfaces, layout groups (settings held), AspectRatioFitter, LayoutUtility, LayoutRebuilder (end-of-frame rebuilds).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface ILayoutElement { float preferredWidth { get; } }
	public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
	public interface ILayoutGroup : ILayoutController { }
	public interface ILayoutSelfController : ILayoutController { }

	// Children are not arranged headless: the groups keep their settings and take part in rebuilds.
	public abstract class LayoutGroup : UIBehaviour, ILayoutGroup
	{
		public virtual void SetLayoutHorizontal() { }
		public virtual void SetLayoutVertical() { }
		protected override void OnEnable() { base.OnEnable(); LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform); }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;
		public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] protected Vector2 m_Spacing = Vector2.zero;
		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
	}

	// Sizes its own rect to the aspect ratio, one axis driving the other.
	public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
	{
		public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

		[SerializeField] AspectMode m_AspectMode = AspectMode.None;
		[SerializeField] float m_AspectRatio = 1;

		public AspectMode aspectMode { get { return m_AspectMode; } set { m_AspectMode = value; SetDirty(); } }
		public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; SetDirty(); } }

		void SetDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform); }
		protected override void OnEnable() { base.OnEnable(); SetDirty(); }

		public virtual void SetLayoutHorizontal()
		{
			var rt = transform as RectTransform;
			if (m_AspectMode == AspectMode.HeightControlsWidth) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio);
		}

		public virtual void SetLayoutVertical()
		{
			var rt = transform as RectTransform;
			if (m_AspectMode == AspectMode.WidthControlsHeight) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio);
		}
	}

	public static class LayoutUtility
	{
		// The largest preferred width of the rect's enabled layout elements, or 0.
		public static float GetPreferredWidth(RectTransform rect)
		{
			if (rect == null) return 0f;
			return rect.GetComponents<ILayoutElement>().Where(e => !(e is Behaviour b) || b.isActiveAndEnabled)
				.Select(e => e.preferredWidth).DefaultIfEmpty(0f).Max();
		}
	}

	public static class LayoutRebuilder
	{
		static readonly List<RectTransform> dirty = new List<RectTransform>();

		static LayoutRebuilder() { Engine.PostFrame += Flush; }

		static List<ILayoutController> Controllers(RectTransform rt)
		{
			return rt.GetComponents<ILayoutController>().Where(c => !(c is Behaviour b) || b.isActiveAndEnabled).ToList();
		}

		// Marks the layout root: the topmost of an unbroken line of parents holding layout groups.
		public static void MarkLayoutForRebuild(RectTransform rect)
		{
			if (rect == null || !rect.gameObject.activeInHierarchy) return;
			var root = rect;
			while (root.parent is RectTransform p && Controllers(p).Any(c => c is ILayoutGroup)) root = p;
			if (root == rect && Controllers(rect).Count == 0) return;
			if (!dirty.Contains(root)) dirty.Add(root);
		}

		static void Flush()
		{
			var roots = dirty.ToArray();
			dirty.Clear();
			foreach (var rt in roots)
			{
				if (rt == null || !rt.gameObject.activeInHierarchy) continue;
				Control(rt, c => c.SetLayoutHorizontal());
				Control(rt, c => c.SetLayoutVertical());
			}
		}

		// Self controllers first, then the rest; children only below an object that has controllers.
		static void Control(RectTransform rt, System.Action<ILayoutController> action)
		{
			var cs = Controllers(rt);
			if (cs.Count == 0) return;
			foreach (var c in cs.Where(c => c is ILayoutSelfController)) Run(c, action);
			foreach (var c in cs.Where(c => !(c is ILayoutSelfController))) Run(c, action);
			for (int i = 0; i < rt.childCount; i++)
				if (rt.GetChild(i) is RectTransform child && child.gameObject.activeInHierarchy) Control(child, action);
		}

		static void Run(ILayoutController c, System.Action<ILayoutController> action)
		{
			try { action(c); } catch (System.Exception e) { Debug.LogException(e); }
		}
	}
}
