/*
 * Holds shared constants, a pluggable log sink and a process-wide set of debug flags for the
 * localization code. Every log call goes through one static delegate installed by OnLog, and until
 * one is installed, or after it is cleared with null, the Log methods drop their messages. The
 * debug flags live in one static bitmask that SetDebugFlag edits and GetDebugFlag reads; the label
 * component checks ShowKeys and ShowUnprocessedStrings when it chooses what text to display.
 */
using System;

namespace leash.core.localization
{
    public static class LocUtils
    {
		#region Constants

        // Categories
        public const char kCurlyBraceOpen       = '{';
        public const char kCurlyBraceClose      = '}';
        public const char kPeriodCharacter      = '.';
        public const char kDashCharacter        = '-';
        public const char kForwardSlash         = '/';
        public const char kSpaceCharacter       = ' ';
        public const char kCommaCharacter       = ',';
        public const char kCaratCharacter       = '|'; 

        // File extensions
		public const string kXMLExtension	    = ".xml";
		public const string kPrefabExtension    = ".prefab";
		public const string kAssetExtension	    = ".asset";
		public const string kMaterialExtension  = ".mat";
        public const string kTextExtension      = ".txt";
        public const string kBytesExtension     = ".bytes";
        public const string kTextureExtension   = ".psd";

        // Directories
		public const string kAssetDirectory	    = "Assets/";
		public const string kResourceDirectory  = "Resources/";
		public const string kResourcePath	    = kAssetDirectory + kResourceDirectory;

		#endregion Constants

		#region Logging

        public enum LogLevel
        {
            Info,
            Debug,
            Warning,
            Error
        }
        /// <summary>
        /// Single sink for all four log levels; OnLog replaces it rather than adding to it, so only
        /// the last installed delegate receives messages.
        /// </summary>
        private static Action<LogLevel, string> s_LogDelegate;

        [Flags]
        public enum DebugFlags
        {
			None = 0x00,

			ShowKeys = 1 << 0,
			ShowUnprocessedStrings = 1 << 1
		}
		/// <summary>
		/// Bitmask of enabled flags, starting at None.
		/// </summary>
		private static DebugFlags s_DebugFlags;

		#endregion Logging

        #region Helper Functions

        /// <summary>
        /// False for a null array, a negative index or an index at or past the end; for a 3-element
        /// array, 0 to 2 pass and 3 fails.
        /// </summary>
        public static bool IsIndexInRange(int index, object[] array)
        {
            return (array != null) && (index >= 0) && (index < array.Length);
        }

        #endregion Helper Functions

        #region Logging

        public static void OnLog(Action<LogLevel, string> loggingDelegate)
        {
            LocUtils.s_LogDelegate = loggingDelegate;
        }

        public static void LogInfo(string message)
        {
            if (LocUtils.s_LogDelegate != null)
            {
                LocUtils.s_LogDelegate(LogLevel.Info, message);
            }
        }

        public static void LogDebug(string message)
        {
			if (LocUtils.s_LogDelegate != null)
			{
				LocUtils.s_LogDelegate(LogLevel.Debug, message);
			}
        }

        public static void LogWarning(string message)
        {
			if (LocUtils.s_LogDelegate != null)
			{
				LocUtils.s_LogDelegate(LogLevel.Warning, message);
			}
       	}

        public static void LogError(string message)
        {
			if (LocUtils.s_LogDelegate != null)
			{
				LocUtils.s_LogDelegate(LogLevel.Error, message);
			}
        }

		#endregion Logging

		#region Debug Flags

		private static event Action<DebugFlags> s_OnDebugFlagsChange;
		public static void AddDebugFlagsChangedListener(Action<DebugFlags> callback)
        {
        	LocUtils.s_OnDebugFlagsChange += callback;

        }
		public static void RemoveDebugFlagsChangedListener(Action<DebugFlags> callback)
        {
			LocUtils.s_OnDebugFlagsChange -= callback;
        }

		/// <summary>
		/// None is ignored because it has no bits to set or clear. Enabling ORs the bits in and
		/// disabling masks them out, so a combined value such as ShowKeys | ShowUnprocessedStrings
		/// changes both flags at once.
		/// </summary>
		public static void SetDebugFlag(DebugFlags flag, bool enabled)
		{
			if (flag == DebugFlags.None)
			{
				return;
			}

			if (enabled)
			{
				LocUtils.s_DebugFlags |= flag;
			}
			else
			{
				LocUtils.s_DebugFlags &= ~flag;
			}
		}

		/// <summary>
		/// True if any bit of flag is set, so asking for a combination succeeds when either flag is
		/// on, and asking for None always gives false.
		/// </summary>
		public static bool GetDebugFlag(DebugFlags flag)
		{
			return (flag & LocUtils.s_DebugFlags) != 0 ;
		}

		#endregion Debug Flags
    }
}
