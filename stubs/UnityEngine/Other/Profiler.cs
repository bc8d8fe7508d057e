// Stand-in for Unity's UnityEngine.Profiler (usedHeapSize is the managed heap of this process; nothing is profiled).
using System;

namespace UnityEngine
{
	public static class Profiler
	{
		public static uint usedHeapSize
		{
			get { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); }
		}
	}
}
