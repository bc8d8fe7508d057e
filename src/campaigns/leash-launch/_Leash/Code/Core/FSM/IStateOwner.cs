/*
 * Internal state owner: add states, get or set one by type with a setup action, and clear.
 */
using System;

namespace leash.core.fsm
{
	internal interface IStateOwner
	{
		void AddState(State state);

		T GetState<T>() where T : State;

		bool SetState<T>(Action<T> stateSetupAction) where T : State;

		void ClearState();
	}
}
