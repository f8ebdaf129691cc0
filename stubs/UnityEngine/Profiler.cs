// Stands in for the Unity engine: UnityEngine.Profiler (memory figures of the managed heap here).
using System;

namespace UnityEngine
{
	public sealed class Profiler
	{
		public static uint GetTotalReservedMemory() { return (uint)Math.Min(uint.MaxValue, GC.GetGCMemoryInfo().TotalCommittedBytes); }
		public static uint GetTotalAllocatedMemory() { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); }
	}
}
