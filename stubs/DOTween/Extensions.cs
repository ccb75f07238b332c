// Stand-in for DOTween: the tween settings and control extensions, and the DO... shortcuts on Transform, UI and sprite components.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }

		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			t.loops = loops < 0 ? -1 : Math.Max(loops, 1);
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.loopType = loopType;
			return t.SetLoops(loops);
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

		// The target jumps to the given value (added to its current one when relative) and tweens back.
		public static T From<T>(this T t, bool isRelative = false) where T : Tweener { t.ApplyFrom(isRelative); return t; }
	}

	public static class TweenExtensions
	{
		public static void Complete(this Tween t, bool withCallbacks = false) { t.CompleteNow(); }

		public static void Kill(this Tween t, bool complete = false) { t.KillNow(complete); }

		public static CustomYieldInstruction WaitForCompletion(this Tween t) { return new TweenWait(t); }

		sealed class TweenWait : CustomYieldInstruction
		{
			readonly Tween tween;
			public TweenWait(Tween tween) { this.tween = tween; }
			public override bool keepWaiting => tween.active;
		}
	}

	public static class ShortcutExtensions
	{
		public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return V3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return V3(target, () => target.localPosition, v => { Vector3 p = target.localPosition; p.x = v.x; target.localPosition = p; }, new Vector3(endValue, 0, 0), duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return V3(target, () => target.position, v => { Vector3 p = target.position; p.z = v.z; target.position = p; }, new Vector3(0, 0, endValue), duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return V3(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		/// <summary>
		/// WorldAxisAdd goes to the plain Euler lerp here, so endValue is reached as an absolute
		/// local rotation, unlike DOTween, which adds it to the current rotation about the world
		/// axes.
		/// </summary>
		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			Func<Vector3> get = () => target.localEulerAngles;
			Action<Vector3> set = v => target.localRotation = Quaternion.Euler(v);
			if (mode == RotateMode.LocalAxisAdd)
			{
				// Turns by endValue about the local axes, from the rotation held when the tween starts.
				Quaternion from = Quaternion.identity;
				get = () => { from = target.localRotation; return Vector3.zero; };
				set = v => target.localRotation = from * Quaternion.Euler(v);
			}
			Vector3Plugin plugin = mode == RotateMode.Fast ? QuaternionPlugin.Fast : Vector3Plugin.Instance;
			return DOTween.Add(new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, get, set, plugin, endValue, duration));
		}

		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
		{
			return Offset(target, () => target.localScale, v => target.localScale = v, duration, false, Punch(punch, duration, vibrato, elasticity));
		}

		public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
		{
			return Offset(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), duration, false, Punch(punch, duration, vibrato, elasticity));
		}

		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
		{
			// Random points in the XY plane, each turned about half way round from the last, ending back at the start.
			int n = Math.Max(2, (int)(vibrato * duration));
			Vector3[] points = new Vector3[n + 1];
			float angle = UnityEngine.Random.Range(0f, 360f);
			for (int i = 1; i < n; i++)
			{
				float size = fadeOut ? strength * (n - i) / n : strength;
				points[i] = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0) * size;
				angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
			}
			Func<float, Vector3> wave = t =>
			{
				float f = Mathf.Clamp01(t) * n;
				int k = Math.Min((int)f, n - 1);
				return points[k] + (points[k + 1] - points[k]) * (f - k);
			};
			return Offset(target, () => target.localPosition, v => target.localPosition = v, duration, snapping, wave);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			var t = new TweenerCore<Vector2, Vector2, VectorOptions>(target, () => target.anchoredPosition,
				v => { Vector2 p = target.anchoredPosition; p.x = v.x; target.anchoredPosition = p; }, Vector2Plugin.Instance, new Vector2(endValue, 0), duration);
			t.snapping = snapping;
			return DOTween.Add(t);
		}

		static TweenerCore<Vector3, Vector3, VectorOptions> V3(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 endValue, float duration, bool snapping)
		{
			var t = new TweenerCore<Vector3, Vector3, VectorOptions>(target, get, set, Vector3Plugin.Instance, endValue, duration);
			t.snapping = snapping;
			return DOTween.Add(t);
		}

		static Tweener Offset(Transform target, Func<Vector3> get, Action<Vector3> set, float duration, bool snapping, Func<float, Vector3> wave)
		{
			var t = V3(target, get, set, Vector3.zero, duration, snapping);
			t.wave = wave;
			return t;
		}

		// Swings out to the punch, back past the start by the elasticity, and dies away to the start.
		static Func<float, Vector3> Punch(Vector3 punch, float duration, int vibrato, float elasticity)
		{
			int n = Math.Max(2, (int)(vibrato * duration));
			float peak = 0.5f / n;
			return t =>
			{
				float s = Mathf.Sin(Mathf.PI * n * t);
				if (s < 0) s *= elasticity;
				return punch * (s * (t <= peak ? 1f : (1f - t) / (1f - peak)));
			};
		}
	}

	public static class DOTweenModuleUI
	{
		public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return DOTween.Add(new TweenerCore<float, float, FloatOptions>(target, () => target.alpha, v => target.alpha = v, FloatPlugin.Instance, endValue, duration));
		}

		public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
		{
			return Alpha(target, () => target.color, c => target.color = c, endValue, duration);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
		{
			return DOTween.Add(new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c, ColorPlugin.Instance, endValue, duration));
		}

		public static TweenerCore<float, float, FloatOptions> DOValue(this Slider target, float endValue, float duration, bool snapping = false)
		{
			var t = new TweenerCore<float, float, FloatOptions>(target, () => target.value, v => target.value = v, FloatPlugin.Instance, endValue, duration);
			t.snapping = snapping;
			return DOTween.Add(t);
		}

		// Only the alpha moves; the other channels keep whatever the target holds meanwhile.
		internal static TweenerCore<Color, Color, ColorOptions> Alpha(object target, Func<Color> get, Action<Color> set, float endValue, float duration)
		{
			return DOTween.Add(new TweenerCore<Color, Color, ColorOptions>(target, get, c => { Color k = get(); k.a = c.a; set(k); }, ColorPlugin.Instance, new Color(0, 0, 0, endValue), duration));
		}
	}

	public static class DOTweenModuleSprite
	{
		public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
		{
			return DOTweenModuleUI.Alpha(target, () => target.color, c => target.color = c, endValue, duration);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
		{
			return DOTween.Add(new TweenerCore<Color, Color, ColorOptions>(target, () => target.color, c => target.color = c, ColorPlugin.Instance, endValue, duration));
		}
	}
}
