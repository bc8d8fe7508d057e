using System;
using System.Collections.Generic;
using leash.core.logging;

/// <summary>
/// The MonoBehaviour that pumps, each frame, the work dispatched to the main thread through Samite
/// and the registered per-frame processes. Also hosts coroutines of objects that are not MonoBehaviours.
/// </summary>
public class ZProcessor : MonoSingleton<ZProcessor>
{
	private static readonly List<Action> s_Processes = new List<Action>();
	private static readonly List<Action> s_ProcessesToRun = new List<Action>();

	private ZProcessor()
		: base( LogGroups.Util, "ZProcessor" )
	{
	}

	/// <summary>
	/// Calls the process once a frame until it is unregistered.
	/// </summary>
	public static void Register( Action process )
	{
		if ( process != null && !s_Processes.Contains( process ) )
		{
			s_Processes.Add( process );
		}
	}

	public static void Unregister( Action process )
	{
		s_Processes.Remove( process );
	}

	/// <summary>
	/// Drops every registered process.
	/// </summary>
	public static void Shutdown()
	{
		s_Processes.Clear();
	}

	private void Update()
	{
		Samite.Watchdog.Heartbeat();
		Samite.RunMainThreadActions();

		s_ProcessesToRun.AddRange( s_Processes );
		for ( int i = 0; i < s_ProcessesToRun.Count; i++ )
		{
			// A process may unregister another one while they run.
			if ( !s_Processes.Contains( s_ProcessesToRun[i] ) )
			{
				continue;
			}

			try
			{
				s_ProcessesToRun[i]();
			}
			catch ( Exception e )
			{
				Log.Error( "Update", "Exception in process {0}: {1}", s_ProcessesToRun[i].Method.Name, e );
			}
		}
		s_ProcessesToRun.Clear();
	}
}
