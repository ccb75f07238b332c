// Stand-in for Unity: UnityEngine.Object (identity, destroyed-equals-null, Instantiate, Destroy, Find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		readonly int id = ++nextId;
		internal bool destroyed;
		string _name;
		public virtual string name { get { return _name ?? ""; } set { _name = value; } }

		public int GetInstanceID() { return id; }
		public override int GetHashCode() { return id; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
		/// <summary>
		/// The type is shown by its short name, as in "Cube (GameObject)", while Unity prints the
		/// full name, as in "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (Dead(a) && Dead(b)) return true;
			return false;
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !Dead(o); }

		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, default, default, false); }
		public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Clone(original, parent, !instantiateInWorldSpace, default, default, false); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, false, position, rotation, true); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Clone(original, parent, false, position, rotation, true); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (obj) Engine.ScheduleDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (obj) Engine.DestroyNow(obj); }
		/// <summary>
		/// The allowDestroyingAssets flag is ignored here. Unity refuses to destroy an asset unless
		/// that flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) SceneManagement.SceneManager.MoveToDontDestroy(go.transform.root.gameObject);
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var r = new List<Object>();
			foreach (var go in Engine.LiveObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) r.Add(go);
				foreach (var c in go.components)
					if (type.IsInstanceOfType(c)) r.Add(c);
			}
			return r.ToArray();
		}
	}

}
