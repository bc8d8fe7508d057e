/*
 * Sets Mel's mood from squirrel (EvilWall) creation and destruction. m_SquirrelsClearedCount is
 * the net number cleared in the current move and is reset at each move end.
 * m_PreviousSquirrelsClearedCount is a signed run that is positive for destructions and negative
 * for creations. m_ConsecutiveMovesCount counts moves since that run last changed direction. When
 * a move ends, it triggers SuperHappy, Happy or SuperMad.
 */
using UnityEngine;

[RequireComponent(typeof(Puzzle_Character))]
public class Puzzle_Character_Mel : MonoBehaviour
{
	public int m_SuperHappyConsectiveCount = 3;
	public int m_SuperHappyClearedCount = 3;
	public int m_SuperMadFailedCount = 2;

	private Puzzle_Character m_PuzzleCharacter = null;
	
	private ZEventBank m_EventBank = null;

	private int m_SquirrelsClearedCount = 0;
	private int m_PreviousSquirrelsClearedCount = 0;
	private int m_ConsecutiveMovesCount = 0;
	private void Start()
	{
		m_PuzzleCharacter = gameObject.GetComponent<Puzzle_Character>();
		m_PuzzleCharacter.SetObjectiveBasedAchievementTypes(AchievementInfo.AchievementType.MelSquirrelLow, AchievementInfo.AchievementType.MelSquirrelMed);
		m_SquirrelsClearedCount = 0;
		m_PreviousSquirrelsClearedCount = 0;
	}
	
	private void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<PuzzleMoveCompleteEvent>(OnPuzzleMoveCompleteEvent),
			ZEventBank.Listener<EvilWall.DestroyedEvent>(OnSquirrelDestroyedEvent),
			ZEventBank.Listener<EvilWall.CreatedEvent>(OnSquirrelCreatedEvent)
		);
	}

	private void OnDisable()
	{
		m_EventBank.RemoveAll();
		m_EventBank = null;
	}

	private void OnPuzzleMoveCompleteEvent( PuzzleMoveCompleteEvent e)
	{
		// The counter rises before the early return, so moves spent showing progress still count
		// toward the streak.
		m_ConsecutiveMovesCount++;

		if ( m_PuzzleCharacter.IsObjectiveProgress() || ObjectiveManager.get.IsComplete)
			return ;

		// With the defaults, SuperHappy plays after three moves in a clearing run that also
		// cleared a squirrel this move, or after three net clears in one move.
		if ( ( m_ConsecutiveMovesCount >= m_SuperHappyConsectiveCount && m_SquirrelsClearedCount > 0 )
		    || m_SquirrelsClearedCount >=m_SuperHappyClearedCount)
		{
			m_PuzzleCharacter.Trigger(Puzzle_Character.StateTypes.SuperHappy);
		}
		else if ( m_SquirrelsClearedCount > 0 )
		{
			m_PuzzleCharacter.Trigger(Puzzle_Character.StateTypes.Happy);
		}
		else if( m_ConsecutiveMovesCount >= m_SuperMadFailedCount 
		        && m_SquirrelsClearedCount < 0)
		{
			m_PuzzleCharacter.Trigger(Puzzle_Character.StateTypes.SuperMad);
		}

		m_SquirrelsClearedCount = 0;
	}

	private void OnSquirrelDestroyedEvent(EvilWall.DestroyedEvent e)
	{
		// The first destruction after a creating run resets the run and the move streak.
		if ( m_PreviousSquirrelsClearedCount < 0 )
		{
			m_PreviousSquirrelsClearedCount = 0;
			m_ConsecutiveMovesCount = 0;
		}
		m_PreviousSquirrelsClearedCount++;
		m_SquirrelsClearedCount++;
	}

	private void OnSquirrelCreatedEvent(EvilWall.CreatedEvent e)
	{
		// The first creation after a destroying run, or from zero, resets the run and the move
		// streak. Later creations keep making the run more negative.
		if ( m_PreviousSquirrelsClearedCount >= 0 )
		{
			m_PreviousSquirrelsClearedCount = 0;
			m_ConsecutiveMovesCount = 0;
		}

		m_PreviousSquirrelsClearedCount--;
		m_SquirrelsClearedCount--;
	}
}
