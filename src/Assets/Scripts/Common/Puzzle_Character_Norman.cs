/*
 * Records Norman's objective progress on the character's animator. After each move it sets the
 * Animation_Variation integer to 1, 2 or 3 when the collected share crosses a threshold, and fires
 * no trigger itself. Start hooks the objective callback and OnDestroy removes it.
 */
using UnityEngine;

using leash.core.behaviour;
using leash.core.logging;
public class Puzzle_Character_Norman : BaseBehaviour
{
	private const int k_ObjectiveProgress1 = 1;
	private const int k_ObjectiveProgress2 = 2;
	private const int k_ObjectiveProgress3 = 3;

	public int m_Objective_1_Percent = 25;
	public int m_Objective_2_Percent = 50;
	public int m_Objective_3_Percent = 75;
	public Puzzle_Character m_PuzzleCharacterScript = null;

	private Puzzle_Character m_PuzzleCharacter = null;
	private int m_PreviousCollected = 0;
	private ZEventBank m_EventBank = null;

	private Puzzle_Character_Norman() : base( LogGroups.Game, "Puzzle_Character_Norman") {}

	private void Start()
	{
		m_PuzzleCharacter = gameObject.GetComponent<Puzzle_Character>();
		m_PuzzleCharacter.onObjectiveCollectedCallback += OnObjectiveCollected;
	}

	private void OnDestroy()
	{
		m_PuzzleCharacter.onObjectiveCollectedCallback -= OnObjectiveCollected;
	}

	private bool OnObjectiveCollected()
	{
		return false;
	}

	private void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<PuzzleMoveCompleteEvent>(OnPuzzleMoveCompleteEvent));
	}

	private void OnDisable()
	{
		m_EventBank.RemoveAll();
		m_EventBank = null;
	}

	private void OnPuzzleMoveCompleteEvent(PuzzleMoveCompleteEvent e)
	{
		int total = 0;
		int objective = 0;
		ObjectiveManager.get.CalcTotalObjectiveCounts(ref total, ref objective);

		int objCount = total - objective;
		// This guard runs before either division, so a level with no objectives never divides by
		// zero.
		if (total <= 0)
			return;

		int percent = objCount * 100 / total;
		int prevPercent = m_PreviousCollected * 100 / total;
		// A move with no new collection leaves the stored count unchanged.
		if ( m_PreviousCollected >= objCount )
			return;

		if (ObjectiveManager.get.IsComplete)
			return;
		
		// For example, with a total of 8, going from 1 to 2 collected moves from 12 to 25, which
		// crosses the first threshold and sets 1. When one move crosses several thresholds, the
		// highest one wins.
		if ( percent >= m_Objective_3_Percent && prevPercent < m_Objective_3_Percent )
			m_PuzzleCharacter.GetAnimator().SetInteger(Puzzle_Character.StateTypes.Animation_Variation.ToString(), k_ObjectiveProgress3);
		else if ( percent >= m_Objective_2_Percent && prevPercent < m_Objective_2_Percent )
			m_PuzzleCharacter.GetAnimator().SetInteger(Puzzle_Character.StateTypes.Animation_Variation.ToString(), k_ObjectiveProgress2);
		else if ( percent >= m_Objective_1_Percent && prevPercent < m_Objective_1_Percent )
			m_PuzzleCharacter.GetAnimator().SetInteger(Puzzle_Character.StateTypes.Animation_Variation.ToString(), k_ObjectiveProgress1);

		// Once the objective is complete, the early return above stops this count from updating.
		m_PreviousCollected = objCount;
	}

}
