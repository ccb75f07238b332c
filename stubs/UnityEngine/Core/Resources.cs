// Stand-in for Unity: UnityEngine.Resources, reading the JSON assets shipped under Resources/ beside the program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance) { return Assets.Load(path, systemTypeInstance ?? typeof(Object)); }
		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			var scene = Engine.LiveObjects().SelectMany(g => g.components.Cast<Object>().Prepend(g));
			// From the assets that Load has made, only ScriptableObjects are added, so prefabs and
			// other loaded assets are not listed through this part. Unity's version also returns
			// loaded assets such as prefabs.
			return scene.Concat(Assets.Loaded()).Where(o => !o.destroyed && type.IsInstanceOfType(o)).Distinct().ToArray();
		}
		public static AsyncOperation UnloadUnusedAssets()
		{
			// The operation is marked finished at once and nothing is unloaded, so every asset in
			// the Load cache stays. Unity frees unreferenced assets while the operation runs.
			var op = new AsyncOperation();
			op.Finish();
			return op;
		}
	}

	internal static class Assets
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		internal static readonly JsonDocumentOptions options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

		internal static IEnumerable<Object> Loaded() { return cache.Values.Where(o => o is ScriptableObject).ToArray(); }

		static bool Placeholder(Type t)
		{
			return typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Object) && t != typeof(GameObject)
				&& !typeof(Component).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t);
		}

		static Object Match(Object o, Type t)
		{
			if (o == null) return null;
			if (t.IsInstanceOfType(o)) return o;
			return o is GameObject g && (typeof(Component).IsAssignableFrom(t) || t.IsInterface) ? g.GetComponent(t) : null;
		}

		internal static Object Load(string path, Type type)
		{
			path = path.Replace('\\', '/').Trim('/');
			// A trailing .json is dropped here, while Unity's Load finds nothing when the path
			// carries a file extension.
			if (path.EndsWith(".json")) path = path.Substring(0, path.Length - 5);
			if (cache.TryGetValue(path, out var hit)) return Match(hit, type);
			if (cache.TryGetValue(path + "|" + type.FullName, out hit)) return hit;
			var file = Path.Combine(Engine.ResourcesPath, path + ".json");
			var name = path.Substring(path.LastIndexOf('/') + 1);
			if (!File.Exists(file))
			{
				// When the file is missing and the type is a plain Object subclass other than
				// GameObject, a component or a ScriptableObject, an empty instance named after the
				// path is made and cached. Unity's Load returns null for any path it cannot find.
				if (!Placeholder(type)) return null;
				var p = Make(type);
				p.name = name;
				return cache[path + "|" + type.FullName] = p;
			}
			using (var doc = JsonDocument.Parse(File.ReadAllText(file), options))
			{
				var e = doc.RootElement;
				if (e.ValueKind != JsonValueKind.Object) { Debug.LogError("Resources: " + file + " is not a JSON object"); return null; }
				if (e.TryGetProperty("components", out _) || e.TryGetProperty("children", out _))
				{
					var fills = new List<(object, JsonElement)>();
					var root = BuildObject(e, null, name, fills);
					cache[path] = root;
					var ctx = new Ctx { path = path, root = root };
					foreach (var (c, json) in fills) Fill(c, json, ctx);
					return Match(root, type);
				}
				Type t = e.TryGetProperty("$type", out var tn) ? FindType(tn.GetString(), typeof(Object)) : type;
				if (t == null || t.IsAbstract || t == typeof(Object) || t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
				{
					Debug.LogError("Resources: " + path + " needs a \"$type\" to be loaded as " + type.Name);
					return null;
				}
				var asset = t.IsSubclassOf(typeof(ScriptableObject)) ? ScriptableObject.Make(t) : Make(t);
				asset.name = name;
				cache[Placeholder(t) ? path + "|" + type.FullName : path] = asset;
				Fill(asset, e, new Ctx { path = path });
				if (asset is ScriptableObject so) ScriptableObject.Wake(so);
				return Match(asset, type);
			}
		}

		static Object Make(Type t) { return (Object)(t.GetConstructor(All, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t)); }

		internal static Type FindType(string name, Type baseType)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (types.TryGetValue(name, out var t)) return t;
			var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(y => y != null); } })
				.Where(x => baseType.IsAssignableFrom(x)).ToArray();
			t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name);
			if (t == null) Debug.LogError("Resources: no type " + name);
			else types[name] = t;
			return t;
		}

		class Ctx { public string path; public GameObject root; }

		static GameObject BuildObject(JsonElement e, Transform parent, string name, List<(object, JsonElement)> fills)
		{
			var go = new GameObject(e.TryGetProperty("name", out var n) ? n.GetString() : name, true);
			if (e.TryGetProperty("active", out var a)) go.ActiveRaw = a.GetBoolean();
			if (e.TryGetProperty("tag", out var tag)) go.tag = tag.GetString();
			if (e.TryGetProperty("layer", out var layer)) go.layer = layer.GetInt32();
			if (parent != null) { go.transform._parent = parent; parent.children.Add(go.transform); }
			var claimed = new HashSet<Component>();
			if (e.TryGetProperty("components", out var comps))
				foreach (var ce in comps.EnumerateArray())
				{
					// "$type" names the component when the component has a field called "type" of its own.
					var t = FindType(ce.TryGetProperty("$type", out var tn) || ce.TryGetProperty("type", out tn) ? tn.GetString() : null, typeof(Component));
					if (t == null) continue;
					var c = go.components.FirstOrDefault(x => x.GetType() == t && !claimed.Contains(x)) ?? go.AddComponent(t);
					claimed.Add(c);
					fills.Add((c, ce));
				}
			if (e.TryGetProperty("children", out var kids))
				foreach (var ke in kids.EnumerateArray()) BuildObject(ke, go.transform, "GameObject", fills);
			return go;
		}

		static MemberInfo Member(Type t, string name)
		{
			for (var k = t; k != null; k = k.BaseType)
			{
				var f = k.GetField(name, All | BindingFlags.DeclaredOnly);
				if (f != null && !f.IsLiteral) return f;
				var p = k.GetProperty(name, All | BindingFlags.DeclaredOnly);
				if (p != null && p.GetSetMethod(true) != null && p.GetIndexParameters().Length == 0) return p;
			}
			return null;
		}

		internal static void Fill(object target, JsonElement e) { Fill(target, e, new Ctx { path = "JSON" }); }

		static void Fill(object target, JsonElement e, Ctx ctx)
		{
			var t = target.GetType();
			foreach (var prop in e.EnumerateObject())
			{
				if (prop.Name == "$type" || target is Component && prop.Name == "type" && !e.TryGetProperty("$type", out _)) continue;
				var m = Member(t, prop.Name);
				if (m == null) { Debug.LogWarning("Resources: " + t.Name + " has no field '" + prop.Name + "' (" + ctx.path + ")"); continue; }
				try
				{
					if (m is FieldInfo f) f.SetValue(target, Convert(prop.Value, f.FieldType, ctx));
					else ((PropertyInfo)m).SetValue(target, Convert(prop.Value, ((PropertyInfo)m).PropertyType, ctx));
				}
				catch (Exception x) { Debug.LogError("Resources: " + ctx.path + ": " + t.Name + "." + prop.Name + ": " + (x.InnerException ?? x).Message); }
			}
			// As Unity's serializer does, a serialized string field the JSON leaves out reads as "", not null.
			foreach (var f in t.GetFields(All))
				if (f.FieldType == typeof(string) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized && !f.IsInitOnly && f.GetValue(target) == null)
					f.SetValue(target, "");
			AfterDeserialize(target);
		}

		internal static void AfterDeserialize(object o)
		{
			var m = o.GetType().GetMethod("OnAfterDeserialize", All, null, Type.EmptyTypes, null);
			if (m != null) m.Invoke(o, null);
		}

		static object Convert(JsonElement e, Type t, Ctx ctx)
		{
			if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			var u = Nullable.GetUnderlyingType(t);
			if (u != null) return Convert(e, u, ctx);
			if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t == typeof(bool)) return e.ValueKind == JsonValueKind.Number ? e.GetDouble() != 0 : e.GetBoolean();
			if (t.IsEnum)
				return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString().Replace('|', ','), true) : Enum.ToObject(t, e.GetInt64());
			if (t.IsPrimitive) return System.Convert.ChangeType(e.ValueKind == JsonValueKind.String ? double.Parse(e.GetString(), System.Globalization.CultureInfo.InvariantCulture) : e.GetDouble(), t);
			if (t == typeof(decimal)) return e.GetDecimal();
			if (t.IsArray)
			{
				var items = e.EnumerateArray().Select(x => Convert(x, t.GetElementType(), ctx)).ToArray();
				var arr = Array.CreateInstance(t.GetElementType(), items.Length);
				for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
				return arr;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (var x in e.EnumerateArray()) list.Add(Convert(x, t.GetGenericArguments()[0], ctx));
				return list;
			}
			if (typeof(Object).IsAssignableFrom(t) || t.IsInterface)
			{
				if (e.ValueKind == JsonValueKind.String) return Ref(e.GetString(), t, ctx);
				var o = Ref(e.GetProperty("path").GetString(), t, ctx);
				if (o != null)
					foreach (var prop in e.EnumerateObject())
					{
						if (prop.Name == "path") continue;
						var m = Member(o.GetType(), prop.Name);
						if (m is FieldInfo f) f.SetValue(o, Convert(prop.Value, f.FieldType, ctx));
						else if (m is PropertyInfo p) p.SetValue(o, Convert(prop.Value, p.PropertyType, ctx));
					}
				return o;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				var d = (IDictionary)Activator.CreateInstance(t);
				var kv = t.GetGenericArguments();
				foreach (var prop in e.EnumerateObject())
					d[kv[0].IsEnum ? Enum.Parse(kv[0], prop.Name) : System.Convert.ChangeType(prop.Name, kv[0])] = Convert(prop.Value, kv[1], ctx);
				return d;
			}
			object v = t.IsValueType || t.GetConstructor(All, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			Fill(v, e, ctx);
			return v;
		}

		static Object Ref(string s, Type t, Ctx ctx)
		{
			if (string.IsNullOrEmpty(s)) return null;
			if (ctx.root != null)
			{
				int colon = s.LastIndexOf(':');
				var p = colon < 0 ? s : s.Substring(0, colon);
				var tr = p == "." || p == "" ? ctx.root.transform : ctx.root.transform.Find(p);
				if (tr != null)
				{
					if (colon >= 0)
					{
						var ct = FindType(s.Substring(colon + 1), typeof(Component));
						return ct == null ? null : tr.gameObject.GetComponent(ct);
					}
					return Match(tr.gameObject, t);
				}
			}
			var o = Load(s, t);
			if (o == null) Debug.LogWarning("Resources: " + ctx.path + " refers to " + s + ", not found as " + t.Name);
			return o;
		}
	}
}
