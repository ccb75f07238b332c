// Stand-in for Unity: UnityEngine.Transform and RectTransform (hierarchy and plain spatial values).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 _localPosition;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; hasChanged = true; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; hasChanged = true; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; hasChanged = true; } }
		public bool hasChanged { get; set; }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}
		public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p) { return Div(Quaternion.Inverse(rotation) * (p - position), lossyScale); }
		static Vector3 Div(Vector3 v, Vector3 s) { return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z); }

		public Transform parent { get { return _parent; } set { SetParent(value, true); } }
		public Transform root => _parent == null ? this : _parent.root;
		public int childCount => children.Count;
		public Transform GetChild(int index)
		{
			if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
			return children[index];
		}
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
		internal bool IsChildOf(Transform p) { for (var t = this; t != null; t = t._parent) if (t == p) return true; return false; }
		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				if (part == "") continue;
				t = part == ".." ? t._parent : t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == _parent) return;
			if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot parent a transform to its own child"); return; }
			Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
			bool was = go.activeInHierarchy;
			var oldRoot = root.gameObject;
			_parent?.children.Remove(this);
			_parent = p;
			p?.children.Add(this);
			if (p == null) { go.sceneData = go.template ? null : oldRoot.sceneData ?? SceneManagement.SceneManager.Active; }
			else go.sceneData = null;
			if (worldPositionStays) { position = wp; rotation = wr; localScale = Div(ws, _parent == null ? Vector3.one : _parent.lossyScale); }
			if (was != go.activeInHierarchy) Engine.Activation(go, !was);
		}
		/// <summary>
		/// Here every root transform gives 0, and SetSiblingIndex below leaves a root where it is.
		/// In Unity, a root's index is its place among the scene's root objects, and
		/// SetSiblingIndex can reorder them.
		/// </summary>
		public int GetSiblingIndex() { return _parent == null ? 0 : _parent.children.IndexOf(this); }
		public void SetSiblingIndex(int i)
		{
			if (_parent == null) return;
			_parent.children.Remove(this);
			_parent.children.Insert(Math.Max(0, Math.Min(i, _parent.children.Count)), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		internal void TakeOver(Transform old)
		{
			_parent = old._parent;
			if (_parent != null) _parent.children[_parent.children.IndexOf(old)] = this;
			children.AddRange(old.children);
			foreach (var c in children) c._parent = this;
			_localPosition = old._localPosition; _localRotation = old._localRotation; _localScale = old._localScale;
			old.destroyed = true;
		}
	}

	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		public enum Edge { Left, Right, Top, Bottom }
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		/// <summary>
		/// Here this is read straight from the x and y of localPosition. In Unity it is measured
		/// from the anchors' reference point, so it matches localPosition only in some layouts.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
		}
		Vector2 ParentSize()
		{
			if (_parent is RectTransform p) return p.rect.size;
			return _parent == null && sizeDelta == Vector2.zero ? new Vector2(Screen.width, Screen.height) : Vector2.zero;
		}
		public Rect rect
		{
			get
			{
				var s = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentSize());
				return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
			}
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			var a = Vector2.Scale(anchorMax - anchorMin, ParentSize());
			sizeDelta = axis == Axis.Horizontal ? new Vector2(size - a.x, sizeDelta.y) : new Vector2(sizeDelta.x, size - a.y);
		}
	}
}
