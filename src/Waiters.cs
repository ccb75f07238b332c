using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Timed callbacks chained one after another on the scaled game clock: Wait(1).Then(a).ThenInterpolate(0.5f, f).
/// A chain starts on the frame after it is made. One given an owner stops once the owner is destroyed.
/// </summary>
public static class Waiters
{
	static readonly List<Waiter> active = new List<Waiter>();
	static Runner runner;

	public static Waiter Wait(float seconds, GameObject owner = null)
	{
		return Start(owner).ThenWait(seconds);
	}

	public static Waiter Interpolate(float duration, Action<float> step, GameObject owner = null)
	{
		return Start(owner).ThenInterpolate(duration, step);
	}

	static Waiter Start(GameObject owner)
	{
		if (runner == null)
		{
			var go = new GameObject("Waiters");
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<Runner>();
		}
		var w = new Waiter(owner, Time.frameCount);
		active.Add(w);
		return w;
	}

	class Runner : MonoBehaviour
	{
		void Update()
		{
			foreach (var w in active.ToArray())
			{
				if (w.startFrame == Time.frameCount)
					continue;
				bool running;
				try
				{
					running = w.Tick(Time.deltaTime);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					running = false;
				}
				if (!running)
					active.Remove(w);
			}
		}
	}
}

public class Waiter
{
	class Step
	{
		public float duration;
		public Action action;
		public Action<float> interpolate;
		public bool timed;
	}

	readonly List<Step> steps = new List<Step>();
	readonly GameObject owner;
	readonly bool owned;
	internal readonly int startFrame;
	int index;
	float elapsed;

	internal Waiter(GameObject owner, int startFrame)
	{
		this.owner = owner;
		owned = !ReferenceEquals(owner, null);
		this.startFrame = startFrame;
	}

	public Waiter Then(Action action)
	{
		steps.Add(new Step { action = action });
		return this;
	}

	public Waiter ThenWait(float seconds)
	{
		steps.Add(new Step { duration = seconds, timed = true });
		return this;
	}

	// step gets the progress from 0 to 1; the last call is always 1.
	public Waiter ThenInterpolate(float duration, Action<float> step)
	{
		steps.Add(new Step { duration = duration, interpolate = step, timed = true });
		return this;
	}

	// Runs one frame of the chain: at most one timed step advances, then any callbacks that follow it.
	// False once the chain is over or its owner is gone.
	internal bool Tick(float deltaTime)
	{
		bool timeUsed = false;
		while (index < steps.Count)
		{
			if (owned && owner == null)
				return false;
			var s = steps[index];
			if (!s.timed)
			{
				index++;
				if (s.action != null) s.action();
				continue;
			}
			if (timeUsed)
				return true;
			timeUsed = true;
			elapsed += deltaTime;
			float t = s.duration > 0 ? Mathf.Clamp01(elapsed / s.duration) : 1f;
			if (s.interpolate != null) s.interpolate(t);
			if (t < 1f)
				return true;
			elapsed = 0;
			index++;
		}
		return false;
	}
}
