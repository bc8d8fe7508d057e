using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// The process's memory as Android's Debug.MemoryInfo counts it, in bytes: private dirty, shared dirty
/// and proportional set size, read from the kernel's /proc/self/smaps_rollup. Where that file cannot be
/// read, the private bytes and working set of the process stand for them (shared dirty is then 0).
/// </summary>
public static class AndroidMemProfiler
{
	private const string kSmapsRollup = "/proc/self/smaps_rollup";

	public static long GetTotalPrivateDirtyMemoryUsage()
	{
		long nBytes = ReadSmapsField("Private_Dirty:");
		return (nBytes >= 0) ? nBytes : Process.GetCurrentProcess().PrivateMemorySize64;
	}

	public static long GetTotalSharedDirtyMemoryUsage()
	{
		return Math.Max(ReadSmapsField("Shared_Dirty:"), 0);
	}

	public static long GetTotalPSSMemoryUsage()
	{
		long nBytes = ReadSmapsField("Pss:");
		return (nBytes >= 0) ? nBytes : Process.GetCurrentProcess().WorkingSet64;
	}

	// The field's value in bytes ("Pss:   221 kB"), or -1 when the file or the field is missing.
	private static long ReadSmapsField(string sField)
	{
		try
		{
			foreach (string sLine in File.ReadLines(kSmapsRollup))
			{
				if (sLine.StartsWith(sField))
				{
					string[] parts = sLine.Substring(sField.Length).Trim().Split(' ');
					return long.Parse(parts[0]) * 1024;
				}
			}
		}
		catch (Exception)
		{
		}
		return -1;
	}
}
