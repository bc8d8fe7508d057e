using System;

namespace leash.core.logging
{
	/// <summary>
	/// Composite values must equal the OR of their bits; LogLevelAll 31 is 1+2+4+8+16.
	/// </summary>
	[Flags]
	public enum LogFlags
	{
		None = 0,
		LogLevelError = 1 << 0,
		LogLevelWarning = 1 << 1,
		LogLevelInfo = 1 << 2,
		LogLevelDebug = 1 << 3,
		LogLevelVerbose = 1 << 4,
		LogUsePlatform = 1 << 5,
		LogUseConsolePlus = 1 << 6,
		LogUseLoggly = 1 << 7,
		LogUseTcp = 1 << 8,
		LogStackTrace = 1 << 9,
		LogBatteryConsumption = 1 << 10,
		/// <summary>
		/// 455 is 1+2+4+64+128+256; it changes if any bit it includes moves.
		/// </summary>
		LogDefaults = 455,           // Levels.Error | Levels.Warning | Levels.Info | Use.ConsolePlus | Use.Loggly | Use.Tcp
		LogLevelAll = 31,            // Levels.Error | Levels.Warning | Levels.Info | Levels.Debug | Levels.Verbose
		/// <summary>
		/// 480 is 32+64+128+256, covering bits 5 through 8.
		/// </summary>
		LogUseAll = 480              // Use.Platform | Use.ConsolePlus | Use.Loggly | Use.Tcp
	}
}
