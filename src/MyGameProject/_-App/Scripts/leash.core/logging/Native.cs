using System;
using leash.core.logging;
using UnityEngine;

namespace leash.core.native
{
	/// <summary>
	/// Calls into the device: its log, its clock, the activity.
	/// </summary>
	public static class Native
	{
		private static readonly object s_LogLock = new object();

		/// <summary>
		/// Writes the message to the device's log (the process's standard output).
		/// </summary>
		public static void Log( LogLevel level, string message )
		{
			lock ( s_LogLock )
			{
				Console.Out.WriteLine( "{0}: {1}", level, message );
				Console.Out.Flush();
			}
		}

		/// <summary>
		/// Sends the app to the background, as the home button does.
		/// </summary>
		public static void MinimizeApp()
		{
			using ( AndroidJavaClass unityPlayer = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ) )
			{
				AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>( "currentActivity" );
				if ( activity != null )
				{
					activity.Call<bool>( "moveTaskToBack", true );
				}
			}
		}

		/// <summary>
		/// Milliseconds since the device started.
		/// </summary>
		public static long Uptime()
		{
			return Environment.TickCount64;
		}
	}
}
