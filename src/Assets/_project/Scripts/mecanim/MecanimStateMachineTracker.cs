/*
 * Applies the inherited parameter tracking and enter/exit events on sub-state machine entry and
 * exit, with SetState filtering by the machine's path hash.
 */
using UnityEngine;

public class MecanimStateMachineTracker : MecanimTracker
{
	public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
	{
		base.OnStateMachineEnter(animator, stateMachinePathHash);

		SetState(animator, stateMachinePathHash, true);

        TriggerEnterState();
	}

	public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
	{
		base.OnStateMachineExit(animator, stateMachinePathHash);

		SetState(animator, stateMachinePathHash, false);

		TriggerExitState();
	}
}
