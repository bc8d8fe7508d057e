using System;
using System.Collections;
using System.Collections.Generic;
using leash.core.logging;
using leash.core.subsystems;

namespace leash.core.time
{
	/// <summary>
	/// Calls each timer's callback in the first frame at or after its target time (AppTime).
	/// </summary>
	internal class TimerManager : ITimerManager
	{
		private struct Timer
		{
			public DateTime TargetTime;
			public Action<DateTime> Callback;
		}

		private readonly List<Timer> m_Timers = new List<Timer>();
		private readonly List<Timer> m_DueTimers = new List<Timer>();

		private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Util, "TimerManager" );

		public Type[] GetDependencies()
		{
			return new Type[0];
		}

		public IEnumerator Initialize( SubsystemContainer container )
		{
			ZProcessor.Register( Process );
			yield return InitializeResult.Success;
		}

		public void Shutdown()
		{
			ZProcessor.Unregister( Process );
			m_Timers.Clear();
		}

		public void AddTimer( DateTime targetTime, Action<DateTime> callback )
		{
			if ( callback == null )
			{
				s_Log.Warning( "AddTimer", "Timer for {0} has no callback", targetTime );
				return;
			}

			// Keep the timers ordered by target time; equal times fire in the order they were added.
			int index = m_Timers.Count;
			while ( index > 0 && m_Timers[index - 1].TargetTime > targetTime )
			{
				index--;
			}
			m_Timers.Insert( index, new Timer { TargetTime = targetTime, Callback = callback } );
		}

		private void Process()
		{
			DateTime now = AppTime.Now;
			while ( m_Timers.Count > 0 && m_Timers[0].TargetTime <= now )
			{
				m_DueTimers.Add( m_Timers[0] );
				m_Timers.RemoveAt( 0 );
			}

			for ( int i = 0; i < m_DueTimers.Count; i++ )
			{
				m_DueTimers[i].Callback( m_DueTimers[i].TargetTime );
			}
			m_DueTimers.Clear();
		}
	}
}
