// Stand-in for DOTween: DOTween.To, the enums and callback type, the easing curves and the manager that advances every tween once a frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>
	/// Only seven easing types exist in this stub, while DOTween's Ease enum has many more.
	/// </summary>
	public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InCirc, OutExpo, OutBack }

	public enum LoopType { Restart, Yoyo }

	public enum RotateMode { Fast, FastBeyond360, LocalAxisAdd }

	public static class DOTween
	{
		static readonly List<Tween> tweens = new List<Tween>();

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Add(new TweenerCore<float, float, FloatOptions>(null, () => getter(), v => setter(v), FloatPlugin.Instance, endValue, duration));
		}

		internal static T Add<T>(T t) where T : Tween
		{
			// Subscribing anew each time keeps exactly one handler even if the engine's event was cleared.
			Engine.PreUpdate -= Update;
			Engine.PreUpdate += Update;
			tweens.Add(t);
			return t;
		}

		/// <summary>
		/// Only the tween's target is matched here, whereas DOTween's Kill also matches tweens by
		/// id.
		/// </summary>
		internal static int Kill(object target, bool complete)
		{
			int n = 0;
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.active || !ReferenceEquals(t.target, target)) continue;
				t.KillNow(complete);
				n++;
			}
			return n;
		}

		static void Update()
		{
			foreach (Tween t in tweens.ToArray()) t.Advance(Time.deltaTime);
			tweens.RemoveAll(t => !t.active);
		}

		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InQuad: return t * t;
				case Ease.OutQuad: return t * (2f - t);
				case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
				case Ease.InCirc: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
				case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
				default:
					const float s = 1.70158f;
					t -= 1f;
					return t * t * ((s + 1f) * t + s) + 1f;
			}
		}
	}
}
