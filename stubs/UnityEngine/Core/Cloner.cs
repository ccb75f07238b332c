// Stand-in for Unity: the copy behind Object.Instantiate (serialised fields, references inside the tree repointed).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		static readonly object Skip = new object();

		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3 pos, Quaternion rot, bool usePosRot)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is ScriptableObject so)
			{
				var copy = ScriptableObject.Make(so.GetType());
				CopyFields(so, copy, new Dictionary<object, object>());
				copy.name = so.name + "(Clone)";
				ScriptableObject.Wake(copy);
				return copy;
			}
			var go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
			{
				var o = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, o, new Dictionary<object, object>());
				o.name = original.name + "(Clone)";
				return o;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var root = CloneTree(go, map);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
			root.name = go.name + "(Clone)";
			var src = go.transform;
			root.transform.localScale = src.localScale;
			if (parent != null)
			{
				root.transform._parent = parent;
				parent.children.Add(root.transform);
				root.sceneData = null;
				if (worldSpace) { root.transform.position = src.position; root.transform.rotation = src.rotation; }
			}
			else if (!go.template) { root.transform.position = src.position; root.transform.rotation = src.rotation; }
			if (usePosRot) { root.transform.position = pos; root.transform.rotation = rot; }
			if (root.activeInHierarchy) Engine.Activation(root, true);
			return original is Component oc ? (Object)map[oc] : root;
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var dst = new GameObject(src.name, false) { tag = src.tag, layer = src.layer };
			dst.ActiveRaw = src.activeSelf;
			map[src] = dst;
			if (src.transform is RectTransform) { var rt = new RectTransform { go = dst }; rt.TakeOver(dst.transform); dst.components[0] = rt; }
			CopyFields(src.transform, dst.transform, map);
			map[src.transform] = dst.transform;
			foreach (var c in src.components.Skip(1))
			{
				if (c.destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = dst;
				dst.components.Add(n);
				map[c] = n;
			}
			foreach (var child in src.transform.children)
			{
				var cc = CloneTree(child.gameObject, map);
				cc.sceneData = null;
				cc.transform._parent = dst.transform;
				dst.transform.children.Add(cc.transform);
			}
			return dst;
		}

		static bool Stub(Type t) { return t.Assembly == typeof(Object).Assembly; }

		// Fields Unity would serialise: for the game's types the public and [SerializeField] ones; for the
		// stand-ins' own types every field (their auto-properties stand for the engine's serialised state).
		internal static FieldInfo[] Fields(Type type)
		{
			if (fieldCache.TryGetValue(type, out var r)) return r;
			var list = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(Inst))
				{
					if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (t == typeof(Transform) && (f.Name == "_parent" || f.Name == "children")) continue;
					if (!Stub(t) && (f.IsInitOnly || !(f.IsPublic || f.GetCustomAttributes(true).Any(a => a.GetType().Name == "SerializeField")))) continue;
					// Fields of interface or object type are skipped even when marked
					// [SerializeReference]. Unity copies such managed references on Instantiate.
					if (!Stub(t) && (f.FieldType.IsInterface || f.FieldType == typeof(object))) continue;
					list.Add(f);
				}
			return fieldCache[type] = list.ToArray();
		}

		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (var f in Fields(src.GetType()))
			{
				var v = Copy(f.GetValue(src), f.FieldType, map, Stub(f.DeclaringType));
				if (v != Skip) f.SetValue(dst, v);
			}
			if (!(src is Transform)) Assets.AfterDeserialize(dst);
		}

		static object Copy(object v, Type declared, Dictionary<object, object> map, bool stub)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			var t = v.GetType();
			// A struct holding references (UI Navigation) gets them repointed too; GetValue gave a boxed copy.
			if (t.IsValueType && !t.IsPrimitive && Fields(t).Any(f => typeof(Object).IsAssignableFrom(f.FieldType))) { CopyFields(v, v, map); return v; }
			if (t.IsValueType || v is string) return v;
			if (v is Delegate) return Skip;
			if (map.TryGetValue(v, out var done)) return done;
			if (v is Array a)
			{
				var et = t.GetElementType();
				if (typeof(Delegate).IsAssignableFrom(et)) return Skip;
				var na = Array.CreateInstance(et, a.Length);
				map[v] = na;
				for (int i = 0; i < a.Length; i++) { var e = Copy(a.GetValue(i), et, map, stub); na.SetValue(e == Skip ? null : e, i); }
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var et = t.GetGenericArguments()[0];
				if (typeof(Delegate).IsAssignableFrom(et)) return Skip;
				var nl = (IList)Activator.CreateInstance(t);
				map[v] = nl;
				foreach (var e in (IList)v) { var x = Copy(e, et, map, stub); nl.Add(x == Skip ? null : x); }
				return nl;
			}
			if ((t.Namespace ?? "").StartsWith("System")) return Skip;
			if (!Stub(t) && !t.IsDefined(typeof(SerializableAttribute), false)) return Skip;
			var n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			map[v] = n;
			CopyFields(v, n, map);
			return n;
		}
	}
}
