using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace leash.core.logging
{
	// Log groups are used to provide a logical way to organize issues in bug reporting tools.
	public static class LogGroups
	{
        #region IMPORTANT!
        /* All logging windows and debug menus automatically populate themselves with these fields.
         * Just specify a new static log group field like this one, and it will immediately become available in the debug menus.
        */
        #endregion

        public static readonly LogGroup AI = new LogGroup("AI");
        /// <summary>
        /// A field whose name duplicates another case-insensitively throws from the LogGroup
        /// constructor during type initialization.
        /// </summary>
        public static readonly LogGroup Animation = new LogGroup("Animation");
        public static readonly LogGroup App = new LogGroup("App");
        public static readonly LogGroup Audio = new LogGroup("Audio");
        public static readonly LogGroup Cache = new LogGroup("Cache");
        public static readonly LogGroup Camera = new LogGroup("Camera");
        public static readonly LogGroup Config = new LogGroup("Config");
        public static readonly LogGroup Content = new LogGroup("Content");
        public static readonly LogGroup DDA = new LogGroup("DDA");
        public static readonly LogGroup EATrace = new LogGroup("EATrace");
        public static readonly LogGroup Game = new LogGroup("Game");
        public static readonly LogGroup Graphics = new LogGroup("Graphics");
        public static readonly LogGroup Input = new LogGroup("Input");
        public static readonly LogGroup Loading = new LogGroup("Loading");
        public static readonly LogGroup Localization = new LogGroup("Localization");
        public static readonly LogGroup Map = new LogGroup("Map");
        public static readonly LogGroup Network = new LogGroup("Network");
        public static readonly LogGroup Performance = new LogGroup("Performance");
        public static readonly LogGroup Service = new LogGroup("Service");
        public static readonly LogGroup Social = new LogGroup("Social");
        public static readonly LogGroup StateMachine = new LogGroup("StateMachine");
        public static readonly LogGroup Telemetry = new LogGroup("Telemetry");
        public static readonly LogGroup Tuning = new LogGroup("Tuning");
        public static readonly LogGroup Tutorial = new LogGroup("Tutorial");
        public static readonly LogGroup UI = new LogGroup("UI");
        public static readonly LogGroup Unity = new LogGroup("Unity");
        public static readonly LogGroup Util = new LogGroup("Util");
		
		#region Log Group Aggregation
		public static IEnumerable<LogGroup> AllLogGroups { get; private set; }
		public static LogGroup[] SortedLogGroups { get; private set; }
		public static string[] LogGroupNames{ get; private set; }
		
		/// <summary>
		/// Static field initializers run before this constructor body, so every group field is
		/// already set when it is aggregated.
		/// </summary>
		static LogGroups()
		{
			AggregateLogGroups();
		}

		private static void AggregateLogGroups()
		{
			HashSet<LogGroup> logGroups = new HashSet<LogGroup>();
			// GetFields returns public fields only. The auto-property backing fields are private,
			// so only the declared LogGroup fields are gathered, and null fields are skipped.
			FieldInfo[] fields = typeof(LogGroups).GetFields();
			foreach (FieldInfo fieldInfo in fields)
			{
				if (fieldInfo.FieldType != typeof(LogGroup))
				{
					continue;
				}

				object fieldValue = fieldInfo.GetValue(null);
				LogGroup group = fieldValue as LogGroup;
				if (group == null)
				{
					continue;
				}

				logGroups.Add(group);
			}

			LogGroups.AllLogGroups = logGroups;
			// OrderBy uses the default string comparer, which is culture-sensitive.
			LogGroups.SortedLogGroups = AllLogGroups.OrderBy(logGroup => logGroup.Name).ToArray();
			LogGroups.LogGroupNames = SortedLogGroups.Select(logGroup => logGroup.Name).ToArray();

			// Because this runs in the static constructor, the exception surfaces as a
			// TypeInitializationException on first use of LogGroups.
			if (SortedLogGroups.Length > 64)
			{ //Every log group should take one bit in a mask in the appropriate debug menu. If there are more than 64 groups, then we have a problem - the log group masks need to be updated.
				throw new OverflowException("Number of log groups exceeds maximum number of options in mask field (64).");
			}
		}
		#endregion
	}
}
