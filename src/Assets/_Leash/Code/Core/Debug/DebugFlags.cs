// Where a file imports both leash.core.debug and leash.core.config.model, DebugFlags is this enum.
global using DebugFlags = leash.core.debug.DebugFlags;
using System;

namespace leash.core.debug
{
	/// <summary>
	/// Each member is one bit so flags combine with OR; the next member would use 1 &lt;&lt; 7.
	/// </summary>
	[Flags]
	public enum DebugFlags
	{
		None = 0,
		DisplayAsserts = 1 << 0,
		SkipConfig = 1 << 1,
		SkipAgeGate = 1 << 2,
		SkipTutorial = 1 << 3,
		SkipGameOverrides = 1 << 4,

		DLCSimulateOutOfStorage = 1 << 5,
		DLCSimulateNoConnectivity = 1 << 6,
	}
}
