/*
 * Raises a Puzzle_Character.ChangeSortingState event with one sorting state when the sub-state
 * machine at m_StatePath is entered, and with another when it is exited. Both animator callbacks
 * go through ChangePuzzleCharacterSortingState, which compares against the path hash computed in
 * OnEnable.
 */
using UnityEngine;

public class PuzzleCharacterChangeSortingStateTrigger : StateMachineBehaviour
{
	//=====================================================================
	// Public Members
	//=====================================================================

	public string m_StatePath;

	[Header("OnStateMachineEnter")]
	public Puzzle_Character.CharacterSortingStates m_EnterSortingState = Puzzle_Character.CharacterSortingStates.Invalid;

	[Header("OnStateMachineExit")]
	public Puzzle_Character.CharacterSortingStates m_ExitSortingState = Puzzle_Character.CharacterSortingStates.Invalid;

	private int m_nStatePathHash;

	private void OnEnable()
	{
		// Hashed once on enable, so the path must be set before then.
		m_nStatePathHash = Animator.StringToHash( m_StatePath );
	}

	//=====================================================================
	// ANIMATOR EVENTS
	//=====================================================================
	public override void OnStateMachineEnter( Animator pAnimator, int nStateMachinePathHash )
	{
		base.OnStateMachineEnter( pAnimator, nStateMachinePathHash );
		
		ChangePuzzleCharacterSortingState( m_EnterSortingState, nStateMachinePathHash );
	}
	
	public override void OnStateMachineExit( Animator pAnimator, int nStateMachinePathHash )
	{
		base.OnStateMachineExit( pAnimator, nStateMachinePathHash );

		ChangePuzzleCharacterSortingState( m_ExitSortingState, nStateMachinePathHash );
	}
	
	//=====================================================================
	// PRIVATE METHODS
	//=====================================================================
	private void ChangePuzzleCharacterSortingState( Puzzle_Character.CharacterSortingStates eState, int nStateMachinePathHash )
	{
		// Other machines' callbacks are ignored. A matching one raises the configured state as is,
		// so leaving a field at Invalid still raises an event carrying Invalid.
		if( m_nStatePathHash != nStateMachinePathHash )
		{
			return;
		}

		ZEventSystem.Raise( new Puzzle_Character.ChangeSortingState( eState ) );
	}
}
