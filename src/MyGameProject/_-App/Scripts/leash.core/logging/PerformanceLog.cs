/*
 * Writes an Info entry in the Performance group that pairs a caller-chosen label with Unity's real
 * time since startup.
 */
using UnityEngine;

namespace leash.core.logging
{
    public static class PerformanceLog
    {
        static readonly LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Performance);

        public static void Sample(string name)
        {
            s_LogEmitter.Info(null, "[Performance] Time to {0}: {1}", name, Time.realtimeSinceStartup.ToString());
        }
    }
}
