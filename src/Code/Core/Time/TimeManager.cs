using System;

namespace leash.core.time
{
	/// <summary>
	/// The current time as numbers (Unix time), and whether the server's time is known.
	/// </summary>
	public class TimeManager : Singleton<TimeManager>
	{
		/// <summary>
		/// Milliseconds since the Unix epoch.
		/// </summary>
		public long TimeInMilliseconds
		{
			get { return (long)(AppTime.Now - TimeUtils.UnixEpoch).TotalMilliseconds; }
		}

		/// <summary>
		/// Seconds since the Unix epoch.
		/// </summary>
		public long TimeInSeconds
		{
			get { return (long)(AppTime.Now - TimeUtils.UnixEpoch).TotalSeconds; }
		}

		/// <summary>
		/// Whether the server's time is known. No server of this game sends its time, so it is not,
		/// and AppTime.ServerNow is the device's time.
		/// </summary>
		public bool HasServerTime
		{
			get { return false; }
		}
	}
}
