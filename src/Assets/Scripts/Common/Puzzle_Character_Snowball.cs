/*
 * Vetoes Snowball's objective-action animation while objective progress is already showing or the
 * objective is complete, and lets every other triggered state through. Start also registers
 * Snowball's achievement types.
 */
using UnityEngine;

[RequireComponent(typeof(Puzzle_Character))]
public class Puzzle_Character_Snowball : MonoBehaviour
{
	private Puzzle_Character m_PuzzleCharacter = null;

	private void Start()
	{
		m_PuzzleCharacter = gameObject.GetComponent<Puzzle_Character>();
		m_PuzzleCharacter.onAnimationTriggeredCallback += OnAnimationTriggered;
		m_PuzzleCharacter.SetObjectiveBasedAchievementTypes(AchievementInfo.AchievementType.SnowballCarrotLow, AchievementInfo.AchievementType.SnowballCarrotMed);
	}

	private void OnDestroy()
	{
		m_PuzzleCharacter.onAnimationTriggeredCallback -= OnAnimationTriggered;
	}

	private bool OnAnimationTriggered( Puzzle_Character.StateTypes state )
	{
		// Returning false refuses the trigger; every other state returns true.
		if ( state == Puzzle_Character.StateTypes.Objective_ExecuteAction )
		{
			if ( m_PuzzleCharacter.IsObjectiveProgress() || ObjectiveManager.get.IsComplete)
				return false ;
		}

		return true ;
	}
}
