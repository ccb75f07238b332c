using System;

/// <summary>
/// Which buttons were pressed in which beat segments of a pattern window: one bit mask per button,
/// the oldest segment in the highest bit. Two patterns are equal when every mask is, so a pattern
/// can look up the move it stands for.
/// </summary>
[Serializable]
public class ButtonPattern : IEquatable<ButtonPattern>
{
	public int A;
	public int B;
	public int X;
	public int Y;
	public int Up;
	public int Down;
	public int Left;
	public int Right;
	public int Clockwise;
	public int CounterClockwise;

	public bool Equals(ButtonPattern other)
	{
		return other != null && A == other.A && B == other.B && X == other.X && Y == other.Y &&
			Up == other.Up && Down == other.Down && Left == other.Left && Right == other.Right &&
			Clockwise == other.Clockwise && CounterClockwise == other.CounterClockwise;
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as ButtonPattern);
	}

	public override int GetHashCode()
	{
		int h = 17;
		foreach (int v in new[] { A, B, X, Y, Up, Down, Left, Right, Clockwise, CounterClockwise })
			h = h * 31 + v;
		return h;
	}
}
