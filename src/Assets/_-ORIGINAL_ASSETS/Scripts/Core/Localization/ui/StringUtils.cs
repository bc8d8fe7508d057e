using System;
using leash.core.localization;
using leash.game.localization;

namespace leash.core.localization.ui
{
	/// <summary>
	/// Localized strings of time spans, from the "strings" table.
	/// </summary>
	public static class StringUtils
	{
		private const string kTable = "strings";

		private const string kAbbreviatedDaysHours = "#TimeAbbrev_DaysHours";
		private const string kAbbreviatedHoursMinutes = "#TimeAbbrev_HoursMinutes";
		private const string kAbbreviatedMinutesSeconds = "#TimeAbbrev_MinutesSeconds";
		private const string kAbbreviatedMinutes = "#TimeAbbrev_Minutes";

		private const string kUltraShortDays = "#TimeUltraShort_Days";
		private const string kUltraShortHours = "#TimeUltraShort_Hours";
		private const string kUltraShortMinutes = "#TimeUltraShort_Minutes";
		private const string kUltraShortSeconds = "#TimeUltraShort_Seconds";

		/// <summary>
		/// The span in its two largest units (days and hours, hours and minutes, minutes and, when asked, seconds).
		/// </summary>
		public static LocString DateToAbbreviatedString( TimeSpan span, bool includeSeconds )
		{
			span = NotNegative( span );
			if ( span.Days > 0 )
			{
				return PetsLocalization.CreateLocString( kTable, kAbbreviatedDaysHours, span.Days, span.Hours );
			}
			if ( span.Hours > 0 )
			{
				return PetsLocalization.CreateLocString( kTable, kAbbreviatedHoursMinutes, span.Hours, span.Minutes );
			}
			if ( includeSeconds )
			{
				return PetsLocalization.CreateLocString( kTable, kAbbreviatedMinutesSeconds, span.Minutes, span.Seconds );
			}
			return PetsLocalization.CreateLocString( kTable, kAbbreviatedMinutes, span.Minutes );
		}

		/// <summary>
		/// The span in its largest unit only.
		/// </summary>
		public static LocString DateToUltraShortString( TimeSpan span )
		{
			span = NotNegative( span );
			if ( span.Days > 0 )
			{
				return PetsLocalization.CreateLocString( kTable, kUltraShortDays, span.Days );
			}
			if ( span.Hours > 0 )
			{
				return PetsLocalization.CreateLocString( kTable, kUltraShortHours, span.Hours );
			}
			if ( span.Minutes > 0 )
			{
				return PetsLocalization.CreateLocString( kTable, kUltraShortMinutes, span.Minutes );
			}
			return PetsLocalization.CreateLocString( kTable, kUltraShortSeconds, span.Seconds );
		}

		private static TimeSpan NotNegative( TimeSpan span )
		{
			return span < TimeSpan.Zero ? TimeSpan.Zero : span;
		}
	}
}
