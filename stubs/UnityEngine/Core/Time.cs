// Stand-in for Unity: UnityEngine.Time on the stand-in's fixed frame clock.
using System;

namespace UnityEngine
{
	public static class Time
	{
		static double scaled, unscaled;
		static float scale = 1f;
		public static float time => (float)scaled;
		public static double timeAsDouble => scaled;
		public static float deltaTime { get; private set; }
		public static float unscaledTime => (float)unscaled;
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// This advances only by the frame steps that Advance adds. In Unity it follows the real
		/// wall clock.
		/// </summary>
		public static float realtimeSinceStartup => (float)unscaled;
		public static double realtimeSinceStartupAsDouble => unscaled;
		public static int frameCount { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale
		{
			get { return scale; }
			set { if (value < 0) throw new ArgumentException("Time.timeScale is out of range."); scale = value; }
		}

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaled += dt;
			deltaTime = dt * scale;
			scaled += deltaTime;
		}
	}
}
