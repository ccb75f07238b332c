// Stand-in for Unity: Animator with a small state machine read from its RuntimeAnimatorController (states, triggers, exit times, events); nothing is posed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length = 1f;
		public bool isLooping;
	}

	// The controller asset's data: states in order (the first is the default), each with its clip length and transitions.
	public class RuntimeAnimatorController : Object
	{
		public List<State> states = new List<State>();

		[Serializable]
		public class State
		{
			public string name, clip;
			public float length = 1f, speed = 1f;
			public bool loop;
			public List<Transition> transitions = new List<Transition>();
			public List<Event> events = new List<Event>();
			// Children (paths under the animator) the state's clip switches on, as an m_IsActive curve does.
			public List<string> show = new List<string>();
			[NonSerialized] AnimationClip made;
			internal AnimationClip Clip() { return made ??= new AnimationClip { name = string.IsNullOrEmpty(clip) ? name : clip, length = length, isLooping = loop }; }
		}

		// Taken when its trigger is set (if any) and, with hasExitTime, once normalized time reaches exitTime.
		[Serializable]
		public class Transition { public string to, trigger; public bool hasExitTime; public float exitTime = 1f; }

		// An animation event: at normalized time `time` of the state, `function` is sent to the animator's GameObject.
		[Serializable]
		public class Event { public float time; public string function, stringParameter; }
	}

	public struct AnimatorStateInfo
	{
		internal string name;
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
		public float speed { get; internal set; }
		public bool loop { get; internal set; }
		public int shortNameHash => Animator.StringToHash(name ?? "");
		public int fullPathHash => Animator.StringToHash("Base Layer." + name);
		public bool IsName(string n) => name != null && (n == name || n == "Base Layer." + name);
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }
		public float weight { get; internal set; }
	}

	public class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;
		[NonSerialized] readonly Dictionary<string, bool> triggers = new Dictionary<string, bool>();
		[NonSerialized] RuntimeAnimatorController.State state;
		[NonSerialized] RuntimeAnimatorController startedWith;
		[NonSerialized] float normalized;

		static readonly List<WeakReference<Animator>> all = new List<WeakReference<Animator>>();
		static Animator() { Engine.PreUpdate += StepAll; }
		public Animator() { all.Add(new WeakReference<Animator>(this)); }

		static void StepAll()
		{
			all.RemoveAll(w => !w.TryGetTarget(out var a) || a.destroyed);
			foreach (var w in all.ToArray())
				if (w.TryGetTarget(out var a) && a.isActiveAndEnabled) a.Advance(Time.deltaTime);
		}

		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name) h = (h ^ c) * 16777619;
			return (int)h;
		}

		RuntimeAnimatorController.State Current()
		{
			if (startedWith != runtimeAnimatorController)
			{
				startedWith = runtimeAnimatorController;
				state = startedWith != null && startedWith.states.Count > 0 ? startedWith.states[0] : null;
				normalized = 0f;
			}
			return state;
		}

		RuntimeAnimatorController.State Find(Predicate<RuntimeAnimatorController.State> p)
		{
			Current();
			return runtimeAnimatorController != null ? runtimeAnimatorController.states.Find(p) : null;
		}

		void Advance(float dt)
		{
			var s = Current();
			if (s == null) return;
			float before = normalized;
			normalized += dt * speed * s.speed / Mathf.Max(s.length, 1e-4f);
			foreach (var e in s.events)
				if (Crossed(e.time, before, normalized, s.loop)) gameObject.SendMessage(e.function, e.stringParameter, SendMessageOptions.DontRequireReceiver);
			if (state != s) return;
			foreach (var t in s.transitions)
			{
				bool triggered = string.IsNullOrEmpty(t.trigger) || (triggers.TryGetValue(t.trigger, out var on) && on);
				if (!triggered || (t.hasExitTime && normalized < t.exitTime) || (string.IsNullOrEmpty(t.trigger) && !t.hasExitTime)) continue;
				if (!string.IsNullOrEmpty(t.trigger)) triggers[t.trigger] = false;
				var next = Find(x => x.name == t.to);
				if (next != null) { state = next; normalized = 0f; Show(next); }
				return;
			}
		}

		void Show(RuntimeAnimatorController.State s)
		{
			foreach (var path in s.show)
			{
				var t = transform.Find(path);
				if (t != null) t.gameObject.SetActive(true);
			}
		}

		static bool Crossed(float at, float from, float to, bool loop)
		{
			if (!loop) return from <= at && at < to;
			for (float k = Mathf.Floor(from); k <= to; k++) if (k + at >= from && k + at < to) return true;
			return false;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			var s = Current();
			return s == null ? default : new AnimatorStateInfo { name = s.name, normalizedTime = normalized, length = s.length, speed = s.speed, loop = s.loop };
		}

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			var s = Current();
			return s == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = s.Clip(), weight = 1f } };
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			var s = Find(x => StringToHash(x.name) == stateNameHash || StringToHash("Base Layer." + x.name) == stateNameHash);
			if (s == null) { Debug.LogWarning("Animator.Play: state could not be found"); return; }
			if (s != state || !float.IsNegativeInfinity(normalizedTime)) normalized = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
			// Here the new state takes effect at once, so state info read right after Play already
			// shows it. In Unity the switch is applied at the animator's next update, and info
			// read in the same frame still shows the old state.
			state = s;
		}

		public void SetTrigger(string name) { triggers[name] = true; }
		public void ResetTrigger(string name) { triggers[name] = false; }
		public bool GetBool(string name) { return triggers.TryGetValue(name, out var on) && on; }
	}
}
