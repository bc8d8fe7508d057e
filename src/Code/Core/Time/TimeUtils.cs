using System;
using System.Globalization;

namespace leash.core.time
{
	/// <summary>
	/// Conversions between DateTime and the strings the game stores, always in UTC.
	/// </summary>
	public static class TimeUtils
	{
		public static readonly DateTime UnixEpoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );

		private const string kDateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
		private const DateTimeStyles kUTCStyles = DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;

		/// <summary>
		/// The time as a UTC ISO 8601 string that TryParseUTC reads back.
		/// </summary>
		public static string DateTimeToString( DateTime time )
		{
			return ToUniversal( time ).ToString( kDateTimeFormat, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// The time in the string, or defaultValue when it is empty or does not parse.
		/// </summary>
		public static DateTime ParseDateTime( string time, DateTime defaultValue )
		{
			DateTime result;
			if ( string.IsNullOrEmpty( time ) || !TryParseUTC( time, out result ) )
			{
				return defaultValue;
			}
			return result;
		}

		/// <summary>
		/// Parses a time, taken as UTC when it names no zone; the result is in UTC.
		/// </summary>
		public static bool TryParseUTC( string time, out DateTime result )
		{
			if ( DateTime.TryParse( time, CultureInfo.InvariantCulture, kUTCStyles, out result ) )
			{
				result = DateTime.SpecifyKind( result, DateTimeKind.Utc );
				return true;
			}
			result = DateTime.MinValue;
			return false;
		}

		/// <summary>
		/// Parses a time in the given format, taken as UTC when it names no zone; the result is in UTC.
		/// </summary>
		public static bool TryParseExactUTC( string time, string format, out DateTime result )
		{
			if ( DateTime.TryParseExact( time, format, CultureInfo.InvariantCulture, kUTCStyles, out result ) )
			{
				result = DateTime.SpecifyKind( result, DateTimeKind.Utc );
				return true;
			}
			result = DateTime.MinValue;
			return false;
		}

		private static DateTime ToUniversal( DateTime time )
		{
			if ( time.Kind == DateTimeKind.Local )
			{
				return time.ToUniversalTime();
			}
			return DateTime.SpecifyKind( time, DateTimeKind.Utc );
		}
	}
}
