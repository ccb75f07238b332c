// Stand-in for DOTween: the value plug-ins (how float, vector, colour and rotation values add and interpolate) and their option types.
using System;
using UnityEngine;

namespace DG.Tweening.Plugins
{
	public abstract class TweenPlugin<T>
	{
		internal abstract T Add(T a, T b);
		internal abstract T Lerp(T a, T b, float t);
		internal virtual T Snap(T v) => v;
		internal virtual T End(T start, T end) => end;
		internal static float Round(float f) => (float)Math.Round(f);
	}

	public sealed class FloatPlugin : TweenPlugin<float>
	{
		internal static readonly FloatPlugin Instance = new FloatPlugin();
		internal override float Add(float a, float b) => a + b;
		internal override float Lerp(float a, float b, float t) => a + (b - a) * t;
		internal override float Snap(float v) => Round(v);
	}

	public sealed class Vector2Plugin : TweenPlugin<Vector2>
	{
		internal static readonly Vector2Plugin Instance = new Vector2Plugin();
		internal override Vector2 Add(Vector2 a, Vector2 b) => a + b;
		internal override Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * t;
		internal override Vector2 Snap(Vector2 v) => new Vector2(Round(v.x), Round(v.y));
	}

	public class Vector3Plugin : TweenPlugin<Vector3>
	{
		internal static readonly Vector3Plugin Instance = new Vector3Plugin();
		internal override Vector3 Add(Vector3 a, Vector3 b) => a + b;
		internal override Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
		internal override Vector3 Snap(Vector3 v) => new Vector3(Round(v.x), Round(v.y), Round(v.z));
	}

	public sealed class ColorPlugin : TweenPlugin<Color>
	{
		internal static readonly ColorPlugin Instance = new ColorPlugin();
		internal override Color Add(Color a, Color b) => a + b;
		internal override Color Lerp(Color a, Color b, float t) => a + (b - a) * t;
	}

	// Euler angles; in Fast mode each axis takes the shorter way round.
	public sealed class QuaternionPlugin : Vector3Plugin
	{
		internal static readonly QuaternionPlugin Fast = new QuaternionPlugin();

		internal override Vector3 End(Vector3 start, Vector3 end)
		{
			for (int i = 0; i < 3; i++)
			{
				float d = (end[i] - start[i]) % 360f;
				if (d > 180f) d -= 360f;
				else if (d < -180f) d += 360f;
				end[i] = start[i] + d;
			}
			return end;
		}
	}
}

namespace DG.Tweening.Plugins.Options
{
	/// <summary>
	/// Empty here; DOTween's option structs hold settings such as snapping, which this stub keeps
	/// on the tweener instead.
	/// </summary>
	public struct FloatOptions { }

	public struct VectorOptions { }

	public struct ColorOptions { }

	public struct QuaternionOptions { }
}
