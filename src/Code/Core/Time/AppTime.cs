using System;

namespace leash.core.time
{
	/// <summary>
	/// The game's clock, in UTC.
	/// </summary>
	public static class AppTime
	{
		/// <summary>
		/// The device's current time, in UTC.
		/// </summary>
		public static DateTime Now
		{
			get { return DateTime.UtcNow; }
		}

		/// <summary>
		/// The current time on the server's clock, in UTC: the device's until the server's time is known
		/// (TimeManager.HasServerTime).
		/// </summary>
		public static DateTime ServerNow
		{
			get { return Now + TimeManager.Instance.ServerOffset; }
		}
	}
}
