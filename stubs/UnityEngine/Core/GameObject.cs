// Stand-in for Unity: UnityEngine.GameObject (active state, components, tag, layer, Find).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool template, dying;
		internal SceneData sceneData;
		bool _active = true;
		/// <summary>
		/// Any string is accepted as a tag here, while Unity throws when the tag is not defined in
		/// the tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is stored as the layer here, while Unity accepts only 0 to 31 and reports an
		/// error for anything else.
		/// </summary>
		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] types) : this(name, false)
		{
			foreach (var t in types) AddComponent(t);
		}
		internal GameObject(string name, bool asTemplate)
		{
			this.name = name;
			template = asTemplate;
			components.Add(new Transform { go = this });
			if (!template) Engine.Register(this);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeSelf => _active;
		internal bool ActiveRaw { set { _active = value; } }
		public bool activeInHierarchy => !template && !destroyed && !dying && _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public Scene scene => new Scene(transform.root.gameObject.sceneData);

		public void SetActive(bool value)
		{
			if (_active == value || destroyed) return;
			bool was = activeInHierarchy;
			_active = value;
			if (was != activeInHierarchy) Engine.Activation(this, !was);
		}

		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return transform;
			if (type == typeof(RectTransform))
			{
				if (transform is RectTransform r) return r;
				var rt = new RectTransform { go = this };
				rt.TakeOver(transform);
				components[0] = rt;
				return rt;
			}
			foreach (var req in Engine.Required(type))
				if (GetComponent(req) == null) AddComponent(req);
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (activeInHierarchy) Engine.Wake(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }
		public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }

		internal IEnumerable<GameObject> Tree(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (var ch in transform.children.ToArray())
				foreach (var g in ch.gameObject.Tree(includeInactive)) yield return g;
		}
		internal IEnumerable<GameObject> Ancestry()
		{
			for (var t = transform; t != null; t = t.parent) yield return t.gameObject;
		}

		public Component GetComponentInChildren(Type type, bool includeInactive = false) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			// The object itself is always searched; its inactive children only with includeInactive.
			return (includeInactive || template || activeInHierarchy ? Tree(includeInactive || template) : new[] { this }).SelectMany(g => g.GetComponents(type)).ToArray();
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public Component GetComponentInParent(Type type) { return GetComponentsInParent(type).FirstOrDefault(); }
		public T GetComponentInParent<T>() { return GetComponentsInParent<T>().FirstOrDefault(); }
		public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
		{
			return Ancestry().Where(g => includeInactive || template || g.activeInHierarchy).SelectMany(g => g.GetComponents(type)).ToArray();
		}
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }

		public bool CompareTag(string t) { return tag == t; }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Engine.Send(new[] { this }, methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				var first = name.TrimStart('/').Split('/')[0];
				foreach (var g in Engine.LiveObjects())
					if (g.transform.parent == null && g.name == first && g.activeInHierarchy)
					{
						var t = g.transform.Find(name.TrimStart('/').Substring(first.Length).TrimStart('/'));
						if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
					}
				return null;
			}
			return Engine.LiveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { return Engine.LiveObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
