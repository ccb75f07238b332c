// Stand-in for Unity: the player loop (frames of 1/60 s, lifecycle calls, Invoke, destroys) as a static runner.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		public const float FrameTime = 1f / 60f;
		public static event Action PreUpdate;
		public static event Action PostFrame;
		// Set by Application.Quit; the host may withdraw a request that Run has not acted on yet.
		public static bool QuitRequested { get; set; }
		public static string ResourcesPath { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
		public static string FirstSceneName { get; set; } = "Main";
		public static readonly Dictionary<string, Action<Scene>> SceneBuilders = new Dictionary<string, Action<Scene>>();

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<(Object obj, double at)> doomed = new List<(Object, double)>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static bool quitDone;

		public static void Step()
		{
			Time.Advance(FrameTime);
			Raise(PreUpdate);
			SceneManager.Progress();
			RunStarts();
			// FixedUpdate runs exactly once per frame while timeScale is above zero. Unity runs it
			// zero or more times per frame to keep its own fixed timestep.
			if (Time.timeScale > 0) ForEachLive("FixedUpdate");
			ForEachLive("Update");
			Invoker.Run();
			Coroutines.Run(false);
			ForEachLive("LateUpdate");
			Coroutines.Run(true);
			Raise(PostFrame);
			FlushDestroys();
		}

		public static void Run(float seconds)
		{
			int frames = (int)Math.Round(seconds / FrameTime);
			for (int i = 0; i < frames && !QuitRequested; i++) Step();
			if (QuitRequested) Quit();
		}

		internal static void Quit()
		{
			if (quitDone) return;
			quitDone = true;
			// Only OnApplicationQuit is sent. Objects are not destroyed, so no OnDisable or
			// OnDestroy follows, unlike Unity's player, which tears down every object on quitting.
			foreach (var c in LiveComponents()) Call(c, "OnApplicationQuit");
		}

		static void Raise(Action a)
		{
			if (a == null) return;
			foreach (Action h in a.GetInvocationList())
				try { h(); } catch (Exception e) { Debug.LogException(e); }
		}

		internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(g => !g.destroyed).ToArray(); }
		internal static IEnumerable<Component> LiveComponents() { return LiveObjects().SelectMany(g => g.components.ToArray()).Where(c => !c.destroyed).ToArray(); }
		internal static void Register(GameObject g)
		{
			objects.Add(g);
			g.sceneData = SceneManager.Active;
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				var pending = LiveComponents().Where(c => c.awoken && !c.started && c.IsOn && c.go.activeInHierarchy).ToArray();
				if (pending.Length == 0) return;
				foreach (var c in pending)
				{
					if (c.destroyed || c.started || !c.IsOn || !c.go.activeInHierarchy) continue;
					c.started = true;
					Call(c, "Start");
				}
			}
		}

		static void ForEachLive(string method)
		{
			foreach (var c in LiveComponents())
				if (c.started && !c.destroyed && c.IsOn && c.go.activeInHierarchy) Call(c, method);
		}

		internal static MethodInfo FindMethod(Type t, string name, int args = 0)
		{
			if (methods.TryGetValue((t, name + args), out var m)) return m;
			for (var k = t; k != null && m == null; k = k.BaseType)
				m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
			return methods[(t, name + args)] = m;
		}

		internal static void Call(Object c, string method)
		{
			var m = FindMethod(c.GetType(), method);
			if (m == null) return;
			try
			{
				var r = m.Invoke(c, null);
				if (r is IEnumerator it && c is MonoBehaviour mb && mb.go.activeInHierarchy) mb.StartCoroutine(it);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		internal static void Send(IEnumerable<GameObject> targets, string method, object value, SendMessageOptions options)
		{
			bool found = false;
			foreach (var g in targets.ToArray())
				foreach (var c in g.components.ToArray())
				{
					var m = FindMethod(c.GetType(), method, value == null ? 0 : 1) ?? (value == null ? FindMethod(c.GetType(), method, 1) : null);
					if (m == null || !c.IsOn) continue;
					found = true;
					try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value }); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
				}
			if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + method + " has no receiver!");
		}

		internal static IEnumerable<Type> Required(Type t)
		{
			foreach (var a in t.GetCustomAttributes(true).Where(a => a.GetType().Name.StartsWith("RequireComponent")))
				foreach (var f in a.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (f.FieldType == typeof(Type) && f.GetValue(a) is Type r) yield return r;
		}

		// A component on an object that is (now) active: Awake once, then OnEnable if enabled.
		internal static void Wake(Component c)
		{
			if (c.destroyed || !c.go.activeInHierarchy) return;
			if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
			if (!c.destroyed && c.IsOn && !c.enabledCalled && c.go.activeInHierarchy) { c.enabledCalled = true; Call(c, "OnEnable"); }
		}

		static void Sleep(Component c)
		{
			if (!c.enabledCalled) return;
			c.enabledCalled = false;
			Call(c, "OnDisable");
		}

		internal static void EnableChanged(Behaviour b, bool on)
		{
			if (on) Wake(b); else Sleep(b);
		}

		// The active-in-hierarchy state of g's tree flipped.
		internal static void Activation(GameObject g, bool on)
		{
			var tree = g.Tree(true).Where(x => x == g || x.activeSelf).ToArray();
			foreach (var x in tree)
			{
				if (x.activeInHierarchy != on) continue;
				foreach (var c in x.components.ToArray())
				{
					if (on) Wake(c);
					else { Sleep(c); if (c is MonoBehaviour mb) Coroutines.StopAll(mb); }
				}
			}
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
			doomed.Add((obj, t <= 0 ? -1 : Time.timeAsDouble + t - 1e-6));
		}

		static void FlushDestroys()
		{
			var due = doomed.Where(d => d.at < 0 || Time.timeAsDouble >= d.at).ToList();
			doomed.RemoveAll(due.Contains);
			foreach (var d in due) if (!d.obj.destroyed) DestroyNow(d.obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject g)
			{
				bool was = g.activeInHierarchy;
				g.dying = true;
				if (was) Activation(g, false);
				var tree = g.Tree(true).ToArray();
				foreach (var x in tree)
					foreach (var c in x.components.ToArray()) Kill(c);
				g.transform._parent?.children.Remove(g.transform);
				foreach (var x in tree) x.destroyed = true;
				objects.RemoveAll(x => x.destroyed);
			}
			else if (obj is Component c)
			{
				if (c is Transform) return;
				Kill(c);
				c.go.components.Remove(c);
			}
			else
			{
				if (obj is ScriptableObject) { Call(obj, "OnDisable"); Call(obj, "OnDestroy"); }
				obj.destroyed = true;
			}
		}

		static void Kill(Component c)
		{
			if (c.destroyed) return;
			Sleep(c);
			if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invoker.Cancel(mb, null); }
			if (c.awoken) Call(c, "OnDestroy");
			c.destroyed = true;
		}
	}

	internal static class Invoker
	{
		// An invoke made during a frame runs on a later frame at the soonest (Unity: time 0 means the next Update cycle).
		class Entry { public MonoBehaviour mb; public string name; public double at; public float rate; public int frame; }
		static readonly List<Entry> all = new List<Entry>();

		internal static void Add(MonoBehaviour mb, string name, float time, float rate)
		{
			if (Engine.FindMethod(mb.GetType(), name) == null) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called."); return; }
			all.Add(new Entry { mb = mb, name = name, at = Time.timeAsDouble + Math.Max(0, time) - 1e-6, rate = rate, frame = Time.frameCount });
		}
		internal static void Cancel(MonoBehaviour mb, string name) { all.RemoveAll(e => e.mb == (object)mb && (name == null || e.name == name)); }
		internal static bool Has(MonoBehaviour mb, string name) { return all.Any(e => e.mb == (object)mb && (name == null || e.name == name)); }

		internal static void Run()
		{
			foreach (var e in all.Where(e => Time.timeAsDouble >= e.at && e.frame != Time.frameCount).OrderBy(e => e.at).ToArray())
			{
				if (!all.Contains(e)) continue;
				if (e.mb.destroyed) { all.Remove(e); continue; }
				if (e.rate > 0) e.at += e.rate; else all.Remove(e);
				if (e.mb.go.activeInHierarchy || e.rate <= 0) Engine.Call(e.mb, e.name);
			}
		}
	}
}
