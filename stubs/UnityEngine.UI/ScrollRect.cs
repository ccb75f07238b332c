// Stand-in for Unity UI: ScrollRect (content moved by normalized position and by velocity with inertia, clamped to the viewport).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] bool m_Inertia = true;
		[SerializeField] float m_DecelerationRate = 0.135f;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		[NonSerialized] Vector2 m_Velocity;
		// Kept for an axis with nothing to scroll, so a set value reads back.
		Vector2 m_Stored;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged ??= new ScrollRectEvent(); } set { m_OnValueChanged = value; } }
		public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalized(value, 1); } }

		RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

		// Content bounds in the view's space (content a child of the view, unscaled): min and size on one axis.
		bool Bounds(int axis, out float viewMin, out float contentMin, out float hidden)
		{
			viewMin = contentMin = hidden = 0f;
			if (m_Content == null || viewRect == null) return false;
			Rect v = viewRect.rect, c = m_Content.rect;
			viewMin = v.min[axis];
			contentMin = m_Content.localPosition[axis] + c.min[axis];
			hidden = c.size[axis] - v.size[axis];
			return hidden > 0f;
		}

		float GetNormalized(int axis)
		{
			if (!Bounds(axis, out float viewMin, out float contentMin, out float hidden)) return m_Stored[axis];
			return (viewMin - contentMin) / hidden;
		}

		void SetNormalized(float value, int axis)
		{
			var before = NormalizedPosition();
			m_Stored[axis] = value;
			if (Bounds(axis, out float viewMin, out float contentMin, out float hidden))
			{
				var p = m_Content.localPosition;
				p[axis] += viewMin - value * hidden - contentMin;
				m_Content.localPosition = p;
			}
			Changed(before);
		}

		Vector2 NormalizedPosition() { return new Vector2(GetNormalized(0), GetNormalized(1)); }

		void Changed(Vector2 before)
		{
			var now = NormalizedPosition();
			if (now != before) onValueChanged.Invoke(now);
		}

		// Inertia as in Unity: the velocity moves the content and decays by decelerationRate per second.
		protected virtual void LateUpdate()
		{
			if (m_Content == null || m_Velocity == Vector2.zero) return;
			float dt = Time.unscaledDeltaTime;
			var before = NormalizedPosition();
			var p = m_Content.localPosition;
			for (int axis = 0; axis < 2; axis++)
			{
				if (!m_Inertia || !(axis == 0 ? m_Horizontal : m_Vertical)) { m_Velocity[axis] = 0f; continue; }
				m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, dt);
				if (Mathf.Abs(m_Velocity[axis]) < 1f) m_Velocity[axis] = 0f;
				p[axis] += m_Velocity[axis] * dt;
			}
			m_Content.localPosition = p;
			for (int axis = 0; axis < 2; axis++)
			{
				if (!Bounds(axis, out float viewMin, out float contentMin, out float hidden)) continue;
				float over = Mathf.Clamp(contentMin, viewMin - hidden, viewMin) - contentMin;
				if (over != 0f) { p[axis] += over; m_Velocity[axis] = 0f; }
			}
			m_Content.localPosition = p;
			Changed(before);
		}
	}
}
