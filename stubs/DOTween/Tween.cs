// Stand-in for DOTween: Tween and Tweener (timing, delay, loops, easing, completion) and TweenerCore, which moves one value.
using System;
using DG.Tweening.Plugins;
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween
	{
		const float Epsilon = 1e-4f;
		internal object target;
		internal float duration, delay, position, delayElapsed;
		internal int loops = 1, completedLoops;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal TweenCallback onComplete;
		internal bool active = true, started, complete;

		internal abstract void Startup();
		internal abstract void Evaluate(float easedTime);

		internal void Advance(float dt)
		{
			if (!active) return;
			// A tween whose target was destroyed simply stops.
			if (target is UnityEngine.Object o && o == null) { active = false; return; }
			try
			{
				Step(dt);
			}
			catch (Exception e)
			{
				active = false;
				Debug.LogException(e);
			}
		}

		void Step(float dt)
		{
			if (!started)
			{
				delayElapsed += dt;
				// A small tolerance keeps whole-frame delays and durations from running one frame long.
				if (delayElapsed < delay - Epsilon) return;
				dt = Math.Max(0f, delayElapsed - delay);
				started = true;
				Startup();
			}
			if (duration <= 0f) { Finish(); return; }
			position += dt;
			while (position >= duration - Epsilon)
			{
				if (loops != -1 && completedLoops + 1 >= loops) { Finish(); return; }
				position -= duration;
				completedLoops++;
			}
			Render(completedLoops, Math.Max(0f, position) / duration);
		}

		void Render(int loop, float t)
		{
			// A Yoyo tween plays its odd loops backwards.
			if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
			Evaluate(DOTween.Evaluate(ease, t));
		}

		void Finish()
		{
			Render(Math.Max(loops, 1) - 1, 1f);
			complete = true;
			active = false;
			onComplete?.Invoke();
		}

		internal void CompleteNow()
		{
			if (!active || loops == -1) return;
			if (!started) { started = true; Startup(); }
			Finish();
		}

		internal void KillNow(bool complete)
		{
			if (complete) CompleteNow();
			active = false;
		}
	}

	public abstract class Tweener : Tween
	{
		internal abstract void ApplyFrom(bool relative);
	}
}

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();

	public delegate void DOSetter<in T>(T pNewValue);

	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		internal T2 startValue, endValue;
		internal bool snapping, fromApplied;
		internal Func<float, T2> wave;
		readonly Func<T2> get;
		readonly Action<T2> set;
		readonly TweenPlugin<T2> plugin;

		internal TweenerCore(object target, Func<T2> get, Action<T2> set, TweenPlugin<T2> plugin, T2 endValue, float duration)
		{
			this.target = target;
			this.get = get;
			this.set = set;
			this.plugin = plugin;
			this.endValue = endValue;
			this.duration = duration;
		}

		internal override void Startup()
		{
			if (fromApplied) return;
			startValue = get();
			endValue = plugin.End(startValue, endValue);
		}

		internal override void Evaluate(float t)
		{
			// Punch and shake tweens add an offset that returns to zero; the others move from start to end.
			T2 v = wave != null ? plugin.Add(startValue, wave(t)) : plugin.Lerp(startValue, endValue, t);
			set(snapping ? plugin.Snap(v) : v);
		}

		internal override void ApplyFrom(bool relative)
		{
			T2 now = get();
			startValue = relative ? plugin.Add(now, endValue) : endValue;
			endValue = now;
			fromApplied = true;
			set(startValue);
		}
	}
}
