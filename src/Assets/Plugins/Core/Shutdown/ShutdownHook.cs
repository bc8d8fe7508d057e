/*
 * Runs registered shutdown callbacks, records restart requests and logs stalls reported through
 * Samite.Watchdog.OnTimeout. Initialize creates the callback list and subscribes the stall
 * handler. Shutdown unsubscribes, runs the callbacks and then drops the list, so AddHook and
 * RemoveHook work only between those two calls. Stall reports are capped by a counter that is
 * never reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using leash.core.logging;
using leash.core.subsystems;
using leash.game;

namespace leash.core.shutdown
{
	class ShutdownHook : IShutdownHook, ISubsystem
	{
		/// <summary>
		/// With 5, timeouts one to five are logged; the sixth unsubscribes the handler without
		/// logging.
		/// </summary>
		const int kMaxStallReports = 5;

		List<Action> m_OnShutdown;
		bool m_RestartRequested;
		int m_MainThreadStallCount;

		static LogEmitter s_Log = new LogEmitter( LogGroups.Game, "ShutdownHook" );

		#region ISubsystem Implementation
		public bool RestartRequested
		{
			get
			{
				return m_RestartRequested;
			}
		}


		public Type[] GetDependencies()
		{
			return new Type[0];
		}

		public IEnumerator Initialize( SubsystemContainer container )
		{
			m_OnShutdown = new List<Action>();

			Samite.Watchdog.OnTimeout += OnMainThreadStalled;

			yield break;
		}


		public void Shutdown()
		{
			if ( Samite.IsInitialized() )
			{ 
				Samite.Watchdog.OnTimeout -= OnMainThreadStalled;
			}

			// Walking backwards runs hooks in reverse order of registration, so later hooks run
			// first; null entries are skipped.
			for ( int i = m_OnShutdown.Count - 1; i >= 0; i-- )
			{
				if ( m_OnShutdown[i] != null )
				{
					m_OnShutdown[i]();
				}
			}

			m_OnShutdown = null;
		}
		#endregion

		#region IShutdownHook Implementation
		public void RequestRestart( string restartLogReason )
		{
			s_Log.Info( "RequestRestart", "With reason {0}.", restartLogReason );
			// Only ever set here; nothing in this class clears it.
			m_RestartRequested = true;
		}


		public void AddHook( Action onShutdown )
		{
			// Duplicates are kept, so a delegate added twice runs twice; List.Remove in RemoveHook
			// drops only its first occurrence.
			m_OnShutdown.Add( onShutdown );
		}


		public void RemoveHook( Action onShutdown )
		{
			m_OnShutdown.Remove( onShutdown );
		}
		#endregion

		private void OnMainThreadStalled()
		{
			m_MainThreadStallCount++;
			if ( m_MainThreadStallCount > kMaxStallReports )
			{
				Samite.Watchdog.OnTimeout -= OnMainThreadStalled;
				return;
			}

			// When no game manager is returned, the log shows "(null)" instead of a state.
			IGameManager gm = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
			s_Log.Error( "OnMainThreadStalled", "Main thread stalled at {0}", gm != null ? gm.gameState.ToString() : "(null)" );
		}
	}
}
