using System;

namespace leash.core.time
{
	/// <summary>
	/// The current time as numbers (Unix time), and the server's time once a server answer has told it.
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
		/// Whether the server's time is known (a server answer has told it, see SetServerTime).
		/// </summary>
		public bool HasServerTime { get; private set; }

		/// <summary>
		/// The server's clock less the device's (zero until the server's time is known).
		/// </summary>
		public TimeSpan ServerOffset { get; private set; }

		/// <summary>
		/// Takes the server's clock from an answer of the server (the offset of its Date from the device's clock when it
		/// came); the first raises ServerTimeInitializedEvent. Main thread.
		/// </summary>
		public void SetServerTime( TimeSpan offset )
		{
			ServerOffset = offset;
			if ( !HasServerTime )
			{
				HasServerTime = true;
				ZEventSystem.Raise( new ServerTimeInitializedEvent() );
			}
		}
	}
}
