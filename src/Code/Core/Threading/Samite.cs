using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using leash.core.logging;
using UnityEngine;

/// <summary>
/// Threading helpers: work dispatched to the main thread (pumped by ZProcessor each frame),
/// work run on a worker thread, the cached persistent data path and the main thread watchdog.
/// </summary>
public static class Samite
{
	/// <summary>
	/// Watches the main thread: when a frame comes more than kTimeoutSeconds after the previous one,
	/// OnTimeout is raised (on the main thread, once it runs again).
	/// </summary>
	public static class Watchdog
	{
		public static event Action OnTimeout;

		private const double kTimeoutSeconds = 30.0;

		private static readonly Stopwatch s_SinceHeartbeat = new Stopwatch();

		internal static void Heartbeat()
		{
			bool stalled = s_SinceHeartbeat.IsRunning && s_SinceHeartbeat.Elapsed.TotalSeconds > kTimeoutSeconds;
			s_SinceHeartbeat.Reset();
			s_SinceHeartbeat.Start();

			if ( stalled )
			{
				Action onTimeout = OnTimeout;
				if ( onTimeout != null )
				{
					onTimeout();
				}
			}
		}

		internal static void Reset()
		{
			s_SinceHeartbeat.Reset();
		}
	}

	private static bool s_Initialized;
	private static int s_MainThreadId;
	private static string s_PersistentDataPath;
	private static readonly Queue<Action> s_MainThreadActions = new Queue<Action>();
	private static readonly List<Action> s_ActionsToRun = new List<Action>();

	private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Util, "Samite" );

	/// <summary>
	/// Call on the main thread: remembers it, caches the paths and makes sure ZProcessor runs.
	/// </summary>
	public static void Initialize()
	{
		s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
		s_PersistentDataPath = Application.persistentDataPath;
		Watchdog.Reset();

		if ( !MonoSingleton<ZProcessor>.HasInstance )
		{
			GameObject processor = new GameObject( "ZProcessor" );
			UnityEngine.Object.DontDestroyOnLoad( processor );
			processor.AddComponent<ZProcessor>();
		}

		if ( !s_Initialized )
		{
			s_Initialized = true;
			s_Log.Info( "Initialize", "Persistent data path: {0}", s_PersistentDataPath );
		}
	}

	public static bool IsInitialized()
	{
		return s_Initialized;
	}

	public static bool IsMainThread()
	{
		return !s_Initialized || Thread.CurrentThread.ManagedThreadId == s_MainThreadId;
	}

	/// <summary>
	/// Application.persistentDataPath, readable from any thread.
	/// </summary>
	public static string PersistentDataPath
	{
		get { return s_PersistentDataPath ?? Application.persistentDataPath; }
	}

	/// <summary>
	/// Runs the action on the main thread during the next frame.
	/// </summary>
	public static void DispatchToMainThread( Action action )
	{
		if ( action == null )
		{
			return;
		}

		lock ( s_MainThreadActions )
		{
			s_MainThreadActions.Enqueue( action );
		}
	}

	/// <summary>
	/// Runs the action on a worker thread. An exception is reported through ErrorHandler.
	/// </summary>
	public static void ExecuteOnWorkerThread( Action action )
	{
		if ( action == null )
		{
			return;
		}

		ThreadPool.QueueUserWorkItem( delegate
		{
			try
			{
				action();
			}
			catch ( Exception e )
			{
				ErrorHandler.ReportThreadException( e );
			}
		} );
	}

	/// <summary>
	/// Runs the actions dispatched to the main thread so far. Called by ZProcessor each frame.
	/// </summary>
	internal static void RunMainThreadActions()
	{
		lock ( s_MainThreadActions )
		{
			while ( s_MainThreadActions.Count > 0 )
			{
				s_ActionsToRun.Add( s_MainThreadActions.Dequeue() );
			}
		}

		for ( int i = 0; i < s_ActionsToRun.Count; i++ )
		{
			try
			{
				s_ActionsToRun[i]();
			}
			catch ( Exception e )
			{
				s_Log.Error( "RunMainThreadActions", "Exception in dispatched action: {0}", e );
			}
		}
		s_ActionsToRun.Clear();
	}
}
