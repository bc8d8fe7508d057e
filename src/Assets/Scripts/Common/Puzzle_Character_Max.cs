/*
 * Drives Max's reactions through the sibling Puzzle_Character. Crossing an objective threshold
 * plays a progress variation from 0 to 2. A cascade at or above a chosen feedback level plays
 * Tiles_Cleared. A random countdown in Update plays an idle breakout after 10 to 15 seconds
 * without progress. Start hooks the objective callback and adds the Max scene score achievements,
 * and OnDestroy undoes both.
 */
using UnityEngine;

using leash.core.behaviour;
using leash.core.logging;
using leash.game.cascadefeedback;


public class Puzzle_Character_Max : BaseBehaviour
{
	private const int kAnimationVariation_First = 0;
	private const int kAnimationVariation_Second = 1;
	private const int kAnimationVariation_Third = 2;
	private const int kAnimationVariation_Cascade = 3;

	public CascadeFeedbackController.FeedbackType m_MinCascadeLevelBreakout;
	public int m_Objective_1_Percent = 25;
	public int m_Objective_2_Percent = 50;
	public int m_Objective_3_Percent = 75;
	public float m_IdleBreakoutMinTime = 10.0f;
	public float m_IdleBreakoutMaxtime = 15.0f;

	private Puzzle_Character m_PuzzleCharacter = null;
	private int m_PreviousCollected = 0;
	private float m_IdleBreakoutTimer = 0.0f;
	private ZEventBank m_EventBank = null;

	private Puzzle_Character_Max() : base( LogGroups.Game, "Puzzle_Character_Max") {}
	
	public void Start()
	{
		m_PuzzleCharacter = gameObject.GetComponent<Puzzle_Character>();
		m_PuzzleCharacter.onObjectiveCollectedCallback += OnObjectiveCollected;
		AchievementTracker.Instance.AddMaxSceneScoreAchievementsToScoreUpdate();
	}

	public void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<PuzzleMoveCompleteEvent>(OnPuzzleMoveCompleteEvent),
			ZEventBank.Listener<InGameFeedbackEvent>( OnInGameFeedbackEvent )
		);

		// Each enable starts a fresh idle countdown.
		ResetIdleBreakout();
	}

	public void OnDisable()
	{
		m_EventBank.RemoveAll();
		m_EventBank = null;
	}

	public void OnDestroy()
	{
		m_PuzzleCharacter.onObjectiveCollectedCallback -= OnObjectiveCollected;
		AchievementTracker.Instance.RemoveMaxSceneScoreAchievementsFromScoreUpdate();
	}

	private bool OnObjectiveCollected()
	{
		return false;
	}

	private void OnPuzzleMoveCompleteEvent( PuzzleMoveCompleteEvent e)
	{
		// Once the objective is complete, moves no longer animate or reset the idle countdown.
		if ( ObjectiveManager.get.IsComplete )
			return ;

		int total = 0;
		int objective = 0;
		ObjectiveManager.get.CalcTotalObjectiveCounts(ref total, ref objective);

		int objCount = total - objective;

		if ( m_PreviousCollected >= objCount )
			return;
		
		// For example, with a total of 40, collecting 21 gives 52 and a previous 18 gives 45, so
		// the 50 threshold is crossed and variation 1 plays. When one move jumps past several
		// thresholds, the highest one wins.
		int percent = objCount * 100 / total;
		int prevPercent = m_PreviousCollected * 100 / total;

		if ( percent >= m_Objective_3_Percent && prevPercent < m_Objective_3_Percent )
		{
			UpdateAnimationProgress(kAnimationVariation_Third);
		}
		else if ( percent >= m_Objective_2_Percent
		     	 && prevPercent < m_Objective_2_Percent )
		{
			UpdateAnimationProgress(kAnimationVariation_Second);
		}
		else if ( percent >= m_Objective_1_Percent
		     	 && prevPercent < m_Objective_1_Percent )
		{
			UpdateAnimationProgress(kAnimationVariation_First);
		}

		// This is reached only on a move that collected more. Other moves leave both the stored
		// count and the idle timer as they were.
		m_PreviousCollected = objCount;
		ResetIdleBreakout();
	}

	private void OnInGameFeedbackEvent( InGameFeedbackEvent niceMoveEvent )
	{
		// The enum values are compared as integers: an event fires when it is at least the
		// configured level and below the Count sentinel. For example, with a minimum of 2, an
		// event of 3 animates and an event of 1 does not.
		int minLevelValue = (int)m_MinCascadeLevelBreakout;
		int eventValue = (int)niceMoveEvent.PuzzleFeedbackType;
		int invalidType = (int)CascadeFeedbackController.FeedbackType.Count;
		bool greaterThanOrEqualMin = (minLevelValue <= eventValue);
		bool lessThanMax = (eventValue < invalidType);

		bool doAnimation = greaterThanOrEqualMin && lessThanMax && !ObjectiveManager.get.IsComplete;
		if (doAnimation)
		{
			m_PuzzleCharacter.Trigger(Puzzle_Character.StateTypes.Tiles_Cleared);
		}
	}

	private void ResetIdleBreakout()
	{
		// The float overload of Random.Range can return either end of the range.
		m_IdleBreakoutTimer = Random.Range(m_IdleBreakoutMinTime, m_IdleBreakoutMaxtime);
	}
	
	private void Update()
	{
		// Update runs only while the component is enabled, so the countdown pauses when it is
		// disabled.
		m_IdleBreakoutTimer -= Time.deltaTime;
		if ( m_IdleBreakoutTimer < 0.0f )
		{
			ResetIdleBreakout();
			m_PuzzleCharacter.Trigger( Puzzle_Character.StateTypes.IdleBreakout );
		}
	}
	
	private void UpdateAnimationProgress(int progressValue)
	{
		// The variation is set before the trigger so the transition reads the new value.
		m_PuzzleCharacter.GetAnimator().SetInteger(Puzzle_Character.StateTypes.Animation_Variation.ToString(), progressValue);
		m_PuzzleCharacter.Trigger(Puzzle_Character.StateTypes.Objective_ExecuteAction);
	}
}
