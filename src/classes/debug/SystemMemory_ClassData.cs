using System.Runtime.InteropServices;
using System;
using leash.core.logging;
using UnityEngine;

/// <summary>
/// Provides access to low level memory statistics
/// </summary>
public static class SystemMemory
{
    /// <summary>
    /// Gets the size of the Mono heap
    /// </summary>
    /// <remarks>
    /// @note This is cheap to call
    /// </remarks>
    /// <returns>mono heap size</returns>
    // The game runs on .NET, not Mono: its GC answers what mono_gc_get_heap_size did.
    public static Int64 GetMonoHeapSize()
    {
        // HeapSizeBytes describes the state at the most recently completed collection, not the
        // current moment.
        return GC.GetGCMemoryInfo().HeapSizeBytes;
    }

    /// <summary>
    /// Gets the size of the used Mono heap
    /// </summary>
    /// <returns>used mono heap size</returns>
    public static Int64 GetMonoUsedSize()
    {
        // Passing false means no collection is forced. The call stays quick, but the figure still
        // counts garbage that has not been collected yet.
        return GC.GetTotalMemory(false);
    }

    /// <summary>
    /// Log an overview of memory stats.
    /// </summary>
    public static void LogMemoryStats()
    {
        // Logs private dirty, shared dirty and PSS, in that order, separated by " : ".
        StaticLogEmitter.Info(LogGroups.Performance, "SystemMemory", "LogMemoryStats", "{0} : {1} : {2}", AndroidMemProfiler.GetTotalPrivateDirtyMemoryUsage(), AndroidMemProfiler.GetTotalSharedDirtyMemoryUsage(), AndroidMemProfiler.GetTotalPSSMemoryUsage());
    }

    /// <summary>
    /// Gets various System Memory stats.
    /// </summary>
    /// <returns>System Memory stats.</returns>
    public static SystemMemoryStats GetSystemMemoryStats()
    {
        SystemMemoryStats stats = new SystemMemoryStats();
        
        stats.Dirty = (ulong)(AndroidMemProfiler.GetTotalPrivateDirtyMemoryUsage());

        return stats;
    }
    
    /// <summary>
    /// Real and dirty memory both read private dirty usage, so the two always report the same
    /// value.
    /// </summary>
    public static uint GetRealMemoryInUse()
    {
        return (uint)(AndroidMemProfiler.GetTotalPrivateDirtyMemoryUsage());
    }
    
    /// <summary>
    /// Always 0, so any sum of real and compressed memory equals the real figure alone.
    /// </summary>
    public static uint GetCompressedMemoryInUse()
    {
        return 0;
    }
    
    public static uint GetDirtyMemoryInUse()
    {
        return (uint)(AndroidMemProfiler.GetTotalPrivateDirtyMemoryUsage());
    }

    /// <summary>
    /// Gets the current size of memory managed by the Unity engine.
    /// </summary>
    /// <remarks>
    /// This returns a number that is roughly equivelant of the total amount of memory
    /// currently allocated by the Unity engine and associated native code to fuel UnityEngine subsystems.
    /// 
    /// Note: This isnt the totaly amount of memory used by the Unity engine, some over it is unmanaged.
    /// </remarks>
    /// <returns>Thea amount of memory by Unity in bytes.</returns>
    public static uint GetUnityMemoryInUse()
    {
        return Profiler.usedHeapSize;
    }
}
