using leash.core.subsystems;
using leash.core.time;

namespace leash.game.util
{
	public static class EventUtil
	{
		/// <summary>
		/// Raises the event after some time has passed.
		/// </summary>
		/// <param name="e">Event to raise</param>
		/// <param name="timeDelay">Time to wait before raising the event.</param>
		public static void RaiseDelayed(ZGameEvent e, float timeDelay)
		{
			// Delays below Mathf.Epsilon, including zero and negative values, raise the event at
			// once without a timer.
			if (timeDelay < UnityEngine.Mathf.Epsilon)
			{
				ZEventSystem.Raise(e);
				return;
			}

			ITimerManager timerManager = SubsystemContainerSingleton<GameSystems>.Get<ITimerManager>();
			timerManager.AddTimer(AppTime.Now.AddSeconds(timeDelay), (tagetTime) => { ZEventSystem.Raise(e); } );
		}
	}
}
