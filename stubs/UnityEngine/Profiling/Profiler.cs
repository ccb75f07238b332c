// Stand-in for Unity: UnityEngine.Profiling.Profiler (memory figures from the .NET GC).
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static long GetTotalAllocatedMemoryLong() { return System.GC.GetTotalMemory(false); }
	}
}
