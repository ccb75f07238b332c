// Stand-in for Unity: UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode); scenes are empty unless the host builds them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	internal sealed class SceneData
	{
		static int nextHandle;
		internal readonly int handle = ++nextHandle;
		internal string name;
		internal bool loaded, unloading;
		internal IEnumerable<GameObject> Roots => Engine.LiveObjects().Where(g => g.transform.parent == null && g.sceneData == this);
	}

	public struct Scene
	{
		internal readonly SceneData data;
		internal Scene(SceneData d) { data = d; }
		public string name => data?.name;
		public int handle => data?.handle ?? 0;
		public bool isLoaded => data != null && data.loaded && !data.unloading;
		public bool IsValid() { return data != null && SceneManager.scenes.Contains(data); }
		public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
		public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
		public override bool Equals(object o) { return o is Scene s && s.data == data; }
		public override int GetHashCode() { return handle; }
	}

	public static class SceneManager
	{
		internal static readonly List<SceneData> scenes = new List<SceneData>();
		static readonly SceneData dontDestroy = new SceneData { name = "DontDestroyOnLoad", loaded = true };
		static readonly List<(SceneData scene, AsyncOperation op, bool load, LoadSceneMode mode)> pending = new List<(SceneData, AsyncOperation, bool, LoadSceneMode)>();
		static SceneData active;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		internal static SceneData Active
		{
			get
			{
				if (active == null) { active = new SceneData { name = Engine.FirstSceneName, loaded = true }; scenes.Add(active); }
				return active;
			}
		}

		public static int sceneCount => scenes.Count;
		public static Scene GetActiveScene() { return new Scene(Active); }
		public static Scene GetSceneAt(int index) { return new Scene(scenes[index]); }
		public static Scene GetSceneByName(string name) { return new Scene(scenes.FirstOrDefault(s => s.name == name)); }
		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded || !scene.IsValid()) throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
			active = scene.data;
			return true;
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { LoadSceneAsync(sceneName, mode); }
		/// <summary>
		/// Any scene name is accepted and gets a new scene entry at once, unlike Unity, which logs
		/// an error and loads nothing for a scene that is not in the build settings.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var _ = Active;
			var d = new SceneData { name = sceneName };
			scenes.Add(d);
			var op = new AsyncOperation();
			pending.Add((d, op, true, mode));
			return op;
		}
		public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			// Unlike Unity, which refuses to unload the last loaded scene, this stub has no such
			// check. Unloading every scene leaves active null, and the next read of Active then
			// creates a fresh scene named Engine.FirstSceneName.
			if (!scene.IsValid() || scene.data.unloading) return null;
			scene.data.unloading = true;
			var op = new AsyncOperation();
			pending.Add((scene.data, op, false, LoadSceneMode.Additive));
			return op;
		}

		internal static void MoveToDontDestroy(GameObject root) { root.sceneData = dontDestroy; }

		// Called once a frame by Engine.Step: finishes the loads and unloads asked for before it. A Single load keeps
		// the scenes still waiting to load, which load after it (the last one asked for wins, as in Unity).
		internal static void Progress()
		{
			foreach (var p in pending.ToArray())
			{
				pending.Remove(p);
				if (p.load) Load(p.scene, p.mode); else Unload(p.scene);
				p.op.Finish();
			}
		}

		static void Load(SceneData d, LoadSceneMode mode)
		{
			if (!scenes.Contains(d)) return;
			if (mode == LoadSceneMode.Single)
				foreach (var other in scenes.Where(s => s != d && !pending.Any(p => p.load && p.scene == s)).ToArray()) Unload(other);
			d.loaded = true;
			var prev = active;
			active = d;
			if (Engine.SceneBuilders.TryGetValue(d.name, out var builder))
				try { builder(new Scene(d)); } catch (Exception e) { Debug.LogException(e); }
			if (mode == LoadSceneMode.Additive && prev != null) active = prev;
			if (sceneLoaded != null)
				foreach (Action<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
					try { h(new Scene(d), mode); } catch (Exception e) { Debug.LogException(e); }
		}

		static void Unload(SceneData d)
		{
			if (!scenes.Contains(d)) return;
			foreach (var g in d.Roots.ToArray()) Engine.DestroyNow(g);
			scenes.Remove(d);
			d.loaded = false;
			if (active == d) active = scenes.FirstOrDefault(s => s.loaded);
		}
	}
}
