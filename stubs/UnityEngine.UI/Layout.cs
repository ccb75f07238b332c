// Stand-in for Unity UI: layout interfaces, layout groups (placing their active children), AspectRatioFitter, LayoutUtility, LayoutRebuilder (end-of-frame rebuilds).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface ILayoutElement { float preferredWidth { get; } }
	public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
	public interface ILayoutGroup : ILayoutController { }
	public interface ILayoutSelfController : ILayoutController { }

	// The groups place their active children when the layout is rebuilt, from the group's upper left corner.
	public abstract class LayoutGroup : UIBehaviour, ILayoutGroup
	{
		public virtual void SetLayoutHorizontal() { }
		public virtual void SetLayoutVertical() { }
		protected override void OnEnable() { base.OnEnable(); LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform); }

		protected List<RectTransform> rectChildren
		{
			get
			{
				var list = new List<RectTransform>();
				for (int i = 0; i < transform.childCount; i++)
					if (transform.GetChild(i) is RectTransform rt && rt.gameObject.activeInHierarchy) list.Add(rt);
				return list;
			}
		}

		// A child at pos from the upper left corner along the axis (x rightward, y downward), sized to size.
		protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
		{
			var p = rect.anchoredPosition;
			p[axis] = axis == 0 ? pos + size * rect.pivot.x : -pos - size * (1 - rect.pivot.y);
			rect.anchoredPosition = p;
			var s = rect.sizeDelta;
			s[axis] = size;
			rect.sizeDelta = s;
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;
		public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }

		// The children one after another along the axis, spacing apart, each keeping its size.
		protected void PlaceAlong(int axis)
		{
			float pos = 0;
			foreach (var child in rectChildren)
			{
				float size = child.rect.size[axis];
				SetChildAlongAxis(child, axis, pos, size);
				SetChildAlongAxis(child, 1 - axis, 0, child.rect.size[1 - axis]);
				pos += size + m_Spacing;
			}
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public override void SetLayoutHorizontal() { PlaceAlong(0); }
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		public override void SetLayoutVertical() { PlaceAlong(1); }
	}

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] protected Vector2 m_Spacing = Vector2.zero;
		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }

		// Rows from the upper left at cellSize + spacing steps, as many columns as the width holds (at least one).
		public override void SetLayoutVertical()
		{
			var width = ((RectTransform)transform).rect.width;
			int columns = Mathf.Max(1, (int)System.Math.Floor((width + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
			var children = rectChildren;
			for (int i = 0; i < children.Count; i++)
			{
				SetChildAlongAxis(children[i], 0, i % columns * (m_CellSize.x + m_Spacing.x), m_CellSize.x);
				SetChildAlongAxis(children[i], 1, i / columns * (m_CellSize.y + m_Spacing.y), m_CellSize.y);
			}
		}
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
