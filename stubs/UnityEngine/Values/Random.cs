// Stand-in for Unity: Random, a seedable xorshift128 generator (InitState for repeatable runs).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static uint s0, s1, s2, s3;
		static Random() { InitState(0x1234567); }

		public static void InitState(int seed)
		{
			uint s = (uint)seed;
			s0 = s; s1 = s * 1812433253u + 1u; s2 = s1 * 1812433253u + 1u; s3 = s2 * 1812433253u + 1u;
			if ((s0 | s1 | s2 | s3) == 0) s3 = 1;
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1; s1 = s2; s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;

		public static float Range(float min, float max) => min + (max - min) * value;

		// min inclusive, max exclusive (swapped roles when min > max), min when they are equal.
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			long span = Math.Abs((long)max - min);
			int k = (int)(Next() % (ulong)span);
			return min < max ? min + k : min - k;
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
				return v;
			}
		}
	}
}
