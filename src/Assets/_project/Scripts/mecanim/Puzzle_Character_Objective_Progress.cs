/*
 * Raises an empty PuzzleCharacterObjectiveProgressEnter event each time the animator enters the
 * state this behaviour is on.
 */
using UnityEngine;
public class PuzzleCharacterObjectiveProgressEnter : ZGameEvent
{

}

public class Puzzle_Character_Objective_Progress : StateMachineBehaviour
{
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
        ZEventSystem.Raise(new PuzzleCharacterObjectiveProgressEnter());
	}
}
