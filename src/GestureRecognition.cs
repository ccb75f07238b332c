using System;
using UnityEngine;

/// <summary>
/// Shared terms and geometry for touch gestures. InputGestureBase sorts each finger's stroke into
/// a Type and a Direction with these, from the positions and deltas it records.
/// </summary>
public static class GestureRecognition
{
	public enum Type { NULL, TAP, HOLD, SCRUB, FLICK }

	public enum Direction { NEUTRAL, RIGHT, UPRIGHT, UP, UPLEFT, LEFT, DOWNLEFT, DOWN, DOWNRIGHT, CIRCULAR_CLOCKWISE, CIRCULAR_COUNTER }

	public enum GestureDirectionMode { FOUR_DIRECTIONAL, EIGHT_DIRECTIONAL, TWO_DIRECTIONAL }

	public enum ScreenPosition { LEFT, RIGHT }

	/// <summary>
	/// Screen.dpi is 0 where the platform cannot tell; 96, the usual desktop value, stands in then.
	/// </summary>
	public static float DPI {
		get { return Screen.dpi > 0f ? Screen.dpi : 96f; }
	}

	public static float DotsPerCentimeter {
		get { return DPI / 2.54f; }
	}

	/// <summary>
	/// Signed turn from a to b in radians, positive when turning clockwise on screen (y up), so a
	/// clockwise circle builds up positive angular momentum.
	/// </summary>
	public static float AngleBetweenVectors(Vector2 a, Vector2 b) {
		return -(float)Math.Atan2(a.x * b.y - a.y * b.x, a.x * b.x + a.y * b.y);
	}

	static readonly Direction[] compass = {
		Direction.RIGHT, Direction.UPRIGHT, Direction.UP, Direction.UPLEFT,
		Direction.LEFT, Direction.DOWNLEFT, Direction.DOWN, Direction.DOWNRIGHT
	};

	/// <summary>
	/// The nearest of 2 (left/right), 4 or 8 evenly spaced directions, starting from right; a zero
	/// vector is NEUTRAL.
	/// </summary>
	public static Direction GetDirection(Vector2 v, int ways) {
		if (v == Vector2.zero)
			return Direction.NEUTRAL;
		double angle = Math.Atan2(v.y, v.x) * Mathf.Rad2Deg;
		if (angle < 0) angle += 360;
		int sector = (int)Math.Round(angle / (360.0 / ways)) % ways;
		return compass[sector * (8 / ways)];
	}
}
