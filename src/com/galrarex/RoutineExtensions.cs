/*
 * Turns a RoutineRank into its int value, clamped to the range 0 to 5.
 */
using UnityEngine;

namespace com.galrarex {
	public static class RoutineExtensions
	{
		public static int ToInt(this RoutineRank r) {
			return Mathf.Clamp((int)r, 0, 5);
		}
	}
}
