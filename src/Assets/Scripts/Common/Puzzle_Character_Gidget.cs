/*
 * Reacts to piece-dropper destruction by passing the dropper type to the sibling Puzzle_Character
 * as an animation variation and firing its objective action. Start does the first subscription,
 * and OnEnable and OnDisable pair up afterwards, with m_EventBank marking whether the listeners
 * are attached.
 */
using UnityEngine;

public class Puzzle_Character_Gidget : MonoBehaviour
{
	private ZEventBank m_EventBank = null;
	private Puzzle_Character m_PuzzleCharacter = null;

	public void Start()
	{
		m_PuzzleCharacter = gameObject.GetComponent<Puzzle_Character>();
		m_PuzzleCharacter.onObjectiveCollectedCallback += OnObjectiveCollected;
		m_PuzzleCharacter.SetObjectiveBasedAchievementTypes(AchievementInfo.AchievementType.GidgetDropperLow, AchievementInfo.AchievementType.GidgetDropperMed);

		m_EventBank = new ZEventBank(
			ZEventBank.Listener<PieceDropper.PieceDropperDestroyedEvent>(OnPieceDropperDestroyedEvent));
	}

	private bool OnObjectiveCollected()
	{
		return false;
	}

	private void OnPieceDropperDestroyedEvent(PieceDropper.PieceDropperDestroyedEvent e)
	{
		// Bubbles droppers, and any dropper destroyed once the objective is complete, get no
		// reaction.
		if(ObjectiveManager.get.IsComplete || e.m_eType == PieceDropper.Types.Bubbles)
			return;

		// The variation is set before the trigger, so the animator's transition can read the
		// dropper type.
		m_PuzzleCharacter.GetAnimator().SetInteger(Puzzle_Character.StateTypes.Animation_Variation.ToString(), (int)e.m_eType);
		m_PuzzleCharacter.Trigger(Puzzle_Character.StateTypes.Objective_ExecuteAction);
	}

	void OnEnable()
	{
		// On the first enable Start has not run yet, so m_PuzzleCharacter is still null. A
		// non-null bank means the listeners are already attached, and subscribing again would
		// double them.
		if(m_PuzzleCharacter == null || m_EventBank != null)
			return;

		m_PuzzleCharacter.onObjectiveCollectedCallback += OnObjectiveCollected;
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<PieceDropper.PieceDropperDestroyedEvent>(OnPieceDropperDestroyedEvent));
	}

	void OnDisable()
	{
		if(m_EventBank == null)
			return;

		m_EventBank.RemoveAll();
		m_EventBank = null;

		m_PuzzleCharacter.onObjectiveCollectedCallback -= OnObjectiveCollected;
	}
}
