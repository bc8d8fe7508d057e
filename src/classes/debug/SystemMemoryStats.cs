/// <summary>
/// Memory figures of the process, in bytes (see SystemMemory.GetSystemMemoryStats).
/// </summary>
public class SystemMemoryStats
{
	public ulong Dirty;
}
