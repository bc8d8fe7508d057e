using System;
using leash.core.logging;

/// <summary>
/// Reports errors of threads other than the main one: ThreadHandlers are told on the main thread.
/// </summary>
public static class ErrorHandler
{
	/// <summary>
	/// Called on the main thread with the message of an exception thrown on a worker thread.
	/// </summary>
	public static event Action<string> ThreadHandlers;

	private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Util, "ErrorHandler" );

	/// <summary>
	/// Logs an error when called from a thread other than the main one.
	/// </summary>
	public static void CheckUnityThread( string caller )
	{
		if ( !Samite.IsMainThread() )
		{
			s_Log.Error( "CheckUnityThread", "{0} called from a thread other than the main thread", caller );
		}
	}

	internal static void ReportThreadException( Exception e )
	{
		string message = e.GetType().Name + ": " + e.Message;
		s_Log.Error( "ReportThreadException", "Exception on worker thread: {0}", e );

		Samite.DispatchToMainThread( delegate
		{
			Action<string> handlers = ThreadHandlers;
			if ( handlers != null )
			{
				handlers( message );
			}
		} );
	}
}
