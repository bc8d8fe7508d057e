/*
 * Raises an empty PuzzleCharacterTilesClearExit event whenever the animator leaves the state
 * carrying this behaviour.
 */
using UnityEngine;

public class PuzzleCharacterTilesClearExit : ZGameEvent
{
}

public class Puzzle_Character_Tiles_Cleared : StateMachineBehaviour
{
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
        ZEventSystem.Raise(new PuzzleCharacterTilesClearExit());
	}
}
