/*
 * Internal subsystem for restart requests with a logged reason, and for adding or removing
 * shutdown actions.
 */
using System;
using leash.core.subsystems;

namespace leash.core.shutdown
{
	internal interface IShutdownHook : ISubsystem
	{
		bool RestartRequested { get; }

		void RequestRestart(string restartLogReason);

		void AddHook(Action onShutdown);

		void RemoveHook(Action onShutdown);
	}
}
