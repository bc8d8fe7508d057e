/*
 * Turns objective progress into Leonard's mood states. After each puzzle move it works out the
 * share of objectives collected, moves through Low, Mid, High or Win as thresholds are crossed,
 * updates the character's idle variation and raises a LeonardProgressEvent. m_PreviousCollected
 * carries the collected count from one move to the next. Awake must fetch the character before any
 * move event arrives.
 */
using UnityEngine;

[RequireComponent(typeof(Puzzle_Character))]
public class Puzzle_Character_Leonard : MonoBehaviour
{
	public class LeonardProgressEvent : ZGameEvent
	{
		public Puzzle_Character_Leonard.States m_State ;
		public float m_Percent ;
		public LeonardProgressEvent(Puzzle_Character_Leonard.States state, int percent)
		{
			m_State = state ;
			// The whole percent becomes a fraction; for example, 50 becomes 0.5.
			m_Percent = percent / 100.0f ;
		}
	}
	
	public enum States
	{
		Invalid = -1,
		Start = 0,
		Low,
		Mid,
		High,
		Win
	};

	/// <summary>
	/// Thresholds are whole percents of the objectives collected.
	/// </summary>
	public int m_LowPercent = 25;
	public int m_MidPercent = 50;
	public int m_HighPercent = 75;

	private int m_PreviousCollected = 0;
	private Puzzle_Character m_PuzzleCharacter = null;
	private ZEventBank m_EventBank = null;
	private States m_State = States.Start;

	private void Awake()
	{
		m_PuzzleCharacter = gameObject.GetComponent<Puzzle_Character>();
		m_PuzzleCharacter.SetObjectiveBasedAchievementTypes(AchievementInfo.AchievementType.LeonardRecipeLow, AchievementInfo.AchievementType.LeonardRecipeMed);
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

	private void OnPuzzleMoveCompleteEvent( PuzzleMoveCompleteEvent e)
	{
		int total = 0;
		int objective = 0;
		ObjectiveManager.get.CalcTotalObjectiveCounts(ref total, ref objective);

		// The collected count is the total minus the second count returned.
		int objCount = total - objective;

		// A move that collected nothing new changes no state and raises no event.
		if ( m_PreviousCollected >= objCount )
			return;

		States newState = m_State;
		// Integer division truncates. For example, with a total of 20, collecting 11 gives 55 and
		// a previous 9 gives 45, so the 50 threshold is crossed and the state becomes Mid. When
		// one move jumps past several thresholds, the highest one wins.
		int percent = objCount * 100 / total;
		int prevPercent = m_PreviousCollected * 100 / total;

		if (ObjectiveManager.get.IsComplete)
		{
			newState = States.Win;
		}
		else if ( percent >= m_HighPercent && prevPercent < m_HighPercent )
		{
			newState = States.High;
		}
		else if ( percent >= m_MidPercent && prevPercent < m_MidPercent )
		{
			newState = States.Mid;
		}
		else if ( percent >= m_LowPercent && prevPercent < m_LowPercent )
		{
			newState = States.Low;
		}

		TryChangeState(newState);


		m_PreviousCollected = objCount;

		ZEventSystem.Raise( new LeonardProgressEvent( m_State, percent ) );
	}

	private void TryChangeState(States newState)
	{
		if (m_State != newState)
		{
			m_State = newState;
			// Win is 4, so the clamp keeps every valid state in the range 0 to 4.
			m_PuzzleCharacter.SetIdleVariation(Mathf.Clamp((int)m_State, 0, 4));
		}
		else if (m_State == States.Start) // beginning of level
		{
			m_PuzzleCharacter.Trigger(Puzzle_Character.StateTypes.Tiles_Cleared);
		}
	}
}
