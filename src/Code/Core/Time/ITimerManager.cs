/*
 * Internal subsystem that schedules a DateTime callback for a target time.
 */
using System;
using leash.core.subsystems;

namespace leash.core.time
{
	internal interface ITimerManager : ISubsystem
	{
		void AddTimer(DateTime targetTime, Action<DateTime> callback);
	}
}
