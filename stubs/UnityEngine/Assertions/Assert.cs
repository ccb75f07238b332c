// Stand-in for Unity: UnityEngine.Assertions.Assert (a failed assertion is logged as an assert, as in a player build).
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool condition, string message = null) { Debug.Assert(condition, "Assertion failed. Value was False" + (message != null ? "\n" + message : "")); }
	}
}
