/*
 * Plays Duke's progress animation per completed move instead of per collection. Its callback
 * vetoes Puzzle_Character's objective-collected animation, and after each completed move it
 * compares total objective progress with the last recorded total. Crossing one of three percentage
 * thresholds picks a matching variation and always fires Duke_ExecuteAction; smaller progress uses
 * a generic variation and fires only when the animator is not already in objective progress.
 */
using UnityEngine;
using leash.game.cascadefeedback;
using leash.core.logging;
using leash.core.behaviour;

public class Puzzle_Character_Duke : BaseBehaviour
	{
	/// <summary>
	/// Animation_Variation values: 1 to 3 for the threshold newly crossed, 4 for progress that
	/// crosses none.
	/// </summary>
	private const int k_ObjectiveProgress1 = 1;
	private const int k_ObjectiveProgress2 = 2;
	private const int k_ObjectiveProgress3 = 3;
	private const int k_ObjectiveProgressMade = 4;
	public Puzzle_Character m_PuzzleCharacterScript;
	/// <summary>
	/// Thresholds as whole percentages of all required objectives, checked from highest to lowest.
	/// </summary>
	public int m_Objective_1_Percent = 25;
	public int m_Objective_2_Percent = 50;
	public int m_Objective_3_Percent = 75;
	private Puzzle_Character m_PuzzleCharacter;
	/// <summary>
	/// Total collected at the last move that made progress; used to tell which threshold was newly
	/// crossed.
	/// </summary>
	private int m_PreviousCollected = 0;
	private ZEventBank m_EventBank;

	private Puzzle_Character_Duke() : base(LogGroups.Game, "Puzzle_Character_Duke")
		{
		}

	#region MONO_METHODS

	private void Start()
		{
		m_PuzzleCharacter = gameObject.GetComponent<Puzzle_Character>();
		m_PuzzleCharacter.onObjectiveCollectedCallback += OnObjectiveCollected;
		m_PuzzleCharacter.SetObjectiveBasedAchievementTypes(AchievementInfo.AchievementType.DukeBonesLow, AchievementInfo.AchievementType.DukeBonesMed);
		}

	private void OnDestroy()
		{
		m_PuzzleCharacter.onObjectiveCollectedCallback -= OnObjectiveCollected;
		}

	private void OnEnable()
		{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<PuzzleMoveCompleteEvent>(new ZEventSystem.EventDelegate<PuzzleMoveCompleteEvent>(OnPuzzleMoveCompleteEvent))
			);
		}

	private void OnDisable()
		{
		m_EventBank.RemoveAll();
		m_EventBank = null;
		}

	#endregion //MONO_METHODS

	#region EVENT_HANDLERS

	/// <summary>
	/// Returning false stops Puzzle_Character from animating each collection; its achievement
	/// update still runs before this is asked.
	/// </summary>
	private bool OnObjectiveCollected()
		{
		return false;
		}


	private void OnPuzzleMoveCompleteEvent(PuzzleMoveCompleteEvent e)
		{
		int totalObjectivesRequired = 0;
		int totalObjectivesRemaining = 0;

		ObjectiveManager.get.CalcTotalObjectiveCounts(ref totalObjectivesRequired, ref totalObjectivesRemaining);

		int totalObjectivesCollected = totalObjectivesRequired - totalObjectivesRemaining;

		bool bValidHigh = false;
		// Integer percentages, rounded down. Example: with 20 required, 4 before and 6 now give 20
		// and 30, crossing 25 for variation 1. A required total of zero would throw on this
		// division.
		int totalCollectedPercent = (totalObjectivesCollected * 100) / totalObjectivesRequired;
		int totalPreviousPercent = (m_PreviousCollected * 100) / totalObjectivesRequired;

		if(m_PreviousCollected < totalObjectivesCollected)
			{
			// Once the objectives are complete, no progress animation plays and
			// m_PreviousCollected stays as it was.
			if(ObjectiveManager.get.IsComplete == true)
				{
				return;
				}

			// Only the highest newly crossed threshold counts: a jump from 20% to 80% picks
			// variation 3 alone.
			if(totalCollectedPercent >= m_Objective_3_Percent && totalPreviousPercent < m_Objective_3_Percent)
				{
				bValidHigh = true;
				m_PuzzleCharacter.GetAnimator().SetInteger(Puzzle_Character.StateTypes.Animation_Variation.ToString(), k_ObjectiveProgress3);
				}
			else if(totalCollectedPercent >= m_Objective_2_Percent && totalPreviousPercent < m_Objective_2_Percent)
				{
				bValidHigh = true;
				m_PuzzleCharacter.GetAnimator().SetInteger(Puzzle_Character.StateTypes.Animation_Variation.ToString(), k_ObjectiveProgress2);
				}
			else if(totalCollectedPercent >= m_Objective_1_Percent && totalPreviousPercent < m_Objective_1_Percent)
				{
				bValidHigh = true;
				m_PuzzleCharacter.GetAnimator().SetInteger(Puzzle_Character.StateTypes.Animation_Variation.ToString(), k_ObjectiveProgress1);
				}
			else
				{
				m_PuzzleCharacter.GetAnimator().SetInteger(Puzzle_Character.StateTypes.Animation_Variation.ToString(), k_ObjectiveProgressMade);
				}

			// Threshold crossings always fire; plain progress fires only when the animator is not
			// already in objective progress, so a running progress animation is not triggered
			// again.
			if(m_PuzzleCharacter.IsObjectiveProgress() == false || bValidHigh == true)
				{
				m_PuzzleCharacter.GetAnimator().SetTrigger(Puzzle_Character.StateTypes.Duke_ExecuteAction.ToString());
				}

			m_PreviousCollected = totalObjectivesCollected;
			}
		}

	#endregion //EVENT_HANDLERS
	}
