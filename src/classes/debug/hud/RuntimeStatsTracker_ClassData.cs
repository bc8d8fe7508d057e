/// <summary>
/// This singleton class is used to track generic runtime statistics, such as average framerate,
/// framerate stability, memory usage etc. You can enable or disable tracking of individual
/// values by calling <see cref="EnableFPSTracking"/> or <see cref="EnableMemoryReportTracking"/>.
/// Tracked values are stored in instances of <see cref="OnlineStats"/>, which are exposed
/// through properties.
/// </summary>
public class RuntimeStatsTracker : MonoSingleton<RuntimeStatsTracker>
{
    private RuntimeStatsTracker ()
        : base(leash.core.logging.LogGroups.Util, "RuntimeStatsTracker")
    {}

    public OnlineStats RealPlusCompressedMemory { get; private set; }
    public OnlineStats RealMemory { get; private set; }
    public OnlineStats CompressedMemory { get; private set; }
    public OnlineStats DirtyMemory { get; private set; }
    public OnlineStats UntrackedMemory { get; private set; }
    public OnlineStats ReservedUnityMemory { get; private set; }
    public OnlineStats UsedManagedMemory { get; private set; }
    public OnlineStats TotalManagedMemory { get; private set; }
    public OnlineStats FrameTime { get; private set; }
    
    /// <summary>
    /// Enables tracking of framerate-related values.
    /// At the moment, frame time (in milliseconds) is the only tracked framerate-related value.
    /// The OnlineStats object holding the samples can be obtained from the <see cref="FrameTime"/>
    /// property.
    /// </summary>
    public void EnableFPSTracking ()
    {
        // Calling this again while tracking keeps the existing stats. Enabling after a disable
        // creates a new OnlineStats, which drops the earlier samples.
        if (!m_FPSEnable)
        {
            m_FPSEnable = true;
            FrameTime = new OnlineStats ();
            StartTracking ();
        }
    }

    /// <summary>
    /// Disables tracking of framerate-related values. Note that stats are not reset, therefore
    /// tracking is stopped the stats will remain in the state they were while tracking was
    /// enabled.
    /// </summary>
    public void DisableFPSTracking ()
    {
        // Only clears the flag. The coroutine skips FPS samples from its next wake and ends once
        // both flags are off.
        m_FPSEnable = false;
    }

    /// <summary>
    /// Enables tracking of various stats related to memory footprint.
    /// At the moment, the stats that are tracked include real memory usage, compressed memory
    /// usage, dirty memory usage, unity managed heap usage and unity total heap usage.
    /// The OnlineStats objects can be accessed through the <see cref="RealMemory"/>,
    /// <see cref="CompressedMemory"/>, <see cref="DirtyMemory"/>, <see cref="UsedManagedMemory"/>
    /// and <see cref="TotalManagedMemory"/> respectively.
    /// </summary>
    public void EnableMemoryReportTracking ()
    {
        if (!m_MemoryReportEnable)
        {
            // Same rule as FPS tracking: re-enabling after a disable replaces every memory
            // OnlineStats with an empty one.
            m_MemoryReportEnable = true;

            RealPlusCompressedMemory = new OnlineStats();
            RealMemory = new OnlineStats();
            CompressedMemory = new OnlineStats();
            TotalManagedMemory = new OnlineStats();
            UsedManagedMemory = new OnlineStats();
            DirtyMemory = new OnlineStats();
            StartTracking ();
        }
    }

    /// <summary>
    /// Disables tracking of memory-footprint related values. Note that stats are not reset,
    /// therefore tracking is stopped the stats will remain in the state they were while
    /// tracking was enabled.
    /// </summary>
    public void DisableMemoryReportTracking ()
    {
        m_MemoryReportEnable = false;
    }

    /// <summary>
    /// Seconds between samples. Below one millisecond, a sample is taken every frame instead of
    /// after a wait.
    /// </summary>
    public float SecondsBetweenSamples = 1.0f;

    void StartTracking ()
    {
        // Keeps a second coroutine from starting when both kinds of tracking are enabled, since
        // two coroutines would each sample every interval.
        if (!m_CoroutineRunning)
        {
            m_CoroutineRunning = true;
            StartCoroutine (SampleCoroutine ());
        }
    }

    System.Collections.IEnumerator SampleCoroutine ()
    {
        // Both flags are checked again after the wait, so a stat disabled during the wait gets no
        // further samples.
        while (m_FPSEnable || m_MemoryReportEnable)
        {
            if (SecondsBetweenSamples < 1.0f / 1000.0f)
            {
                yield return null;
            }
            else 
            {
                yield return new UnityEngine.WaitForSeconds(SecondsBetweenSamples);
            }
            
            if (m_FPSEnable)
            {
                float sampleTime = UnityEngine.Time.realtimeSinceStartup;
                float deltaTime = sampleTime - m_LastSampleTime;
                m_LastSampleTime = sampleTime;
                int frameCount = UnityEngine.Time.renderedFrameCount;
                int deltaFrames = frameCount - m_LastFrameCount;
                m_LastFrameCount = UnityEngine.Time.renderedFrameCount;

                // No sample is added when no frame was rendered in the interval, which avoids
                // dividing by zero.
                if (deltaFrames > 0)
                {
                    // Average milliseconds per frame over the interval. Example: 1.0 s and 50
                    // frames give 1000 / 50 = 20 ms.
                    FrameTime.AddSample (deltaTime * 1000.0f / deltaFrames);
                }
            }

            uint realMem = 0, compressedMem = 0, dirtyMem = 0;
            long totalManaged = 0;
            
            if (m_MemoryReportEnable)
            {
                realMem = SystemMemory.GetRealMemoryInUse();
                compressedMem = SystemMemory.GetCompressedMemoryInUse();
                totalManaged = SystemMemory.GetMonoHeapSize();
                dirtyMem = SystemMemory.GetDirtyMemoryInUse();

                RealMemory.AddSample(BytesToMegs(realMem));
                CompressedMemory.AddSample(BytesToMegs(compressedMem));
                DirtyMemory.AddSample(BytesToMegs(dirtyMem));
                UsedManagedMemory.AddSample(BytesToMegs(SystemMemory.GetMonoUsedSize()));
                TotalManagedMemory.AddSample(BytesToMegs(totalManaged));
                // The sum is taken in bytes before conversion. Compressed memory is always 0 here,
                // so this matches RealMemory.
                RealPlusCompressedMemory.AddSample(BytesToMegs(realMem + compressedMem));
            }
        }

        // Cleared when the loop exits so that a later enable can start a new coroutine.
        m_CoroutineRunning = false;
    }
    
    /// <summary>
    /// uint arguments widen to long. Dividing by a double keeps the fraction. Example: 3,145,728
    /// bytes give 3.0.
    /// </summary>
    static double BytesToMegs (long bytes)
    {
        return bytes / (1024.0 * 1024.0);
    }

    float m_LastSampleTime;
    int m_LastFrameCount;
    bool m_FPSEnable;
    bool m_MemoryReportEnable;
    bool m_CoroutineRunning;
}
