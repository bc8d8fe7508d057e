using System.Linq;
using System.Collections.Generic;
using leash.core.logging;
using leash.core.subsystems; 
using UnityEngine;
using System.Collections;
using Assets.Pets.Scripts;

/// <summary>
/// Tracks every board spot holding a lock wall and, on each next-move operation, clears the visible
/// ones once the level's condition is met.
/// </summary>
public class LockWallManager : MonoBehaviour
{
	public HashSet<BoardSpot> m_pAllLockWallSet { get; private set; }
	public bool DidDestroyWalls { get; set; }
	
	ZEventBank m_EventBank;
	bool m_bDestroyVisibleWhenNoRevealRemaining;

	void OnEnable()
	{
		DidDestroyWalls = false;

		m_EventBank = new ZEventBank( ZEventBank.Listener<PuzzleRoundStartEvent>( OnPuzzleRoundStartEvent ), 
								ZEventBank.Listener<BoardSpotEvent>( OnBoardSpotEvent ));

		// Gather the Setup info from the level
		PuzzleLevel puzzleLevelData = Puzzle.get.puzzleLevelData.PuzzleLevel; 
 		// Levels with reveal view zones, or the force flag, use the reveal rule below; all others
 		// drop walls only once the objectives are complete.
 		if ( puzzleLevelData.m_RevealViewZones.Count > 0 || puzzleLevelData.m_ForceLockWallDestroyIfNoVisibleReveal )
		{
			// Make sure that if the view zone is setup correctly
			StaticLogEmitter.Assert(puzzleLevelData.m_RevealLayouts.Count > 0, LogGroups.Game, "LockWallManager", "OnEnable",
				"Reveal view zone data is setup in a level with no reveal layouts!");

			m_bDestroyVisibleWhenNoRevealRemaining = true;
		}
	}

	void OnDisable()
	{
		if( m_EventBank != null )
		{
			m_EventBank.RemoveAll();
			m_EventBank = null;
		}
	}

	void OnPuzzleRoundStartEvent(PuzzleRoundStartEvent e)
	{
		// Rebuilt at each round start. Until the first round start the set is null, so both
		// handlers would throw if called earlier.
		var lockWalls = Puzzle.get.board.Where(pBS => pBS.m_LockWall > 0);
		m_pAllLockWallSet = new HashSet<BoardSpot>(lockWalls);
	}

	void OnBoardSpotEvent(BoardSpotEvent e)
	{
		if(e.action == BoardSpotEvent.eAction.BlockRemoved)
		{ 
			// Removing a spot that is not in the set does nothing, so every block removal can be
			// passed through.
			m_pAllLockWallSet.Remove(e.boardSpot); 
		}
	}

	public void AttachNextMoveOperation( PuzzleNextMoveOperation pNextMoveOperation )
	{
		pNextMoveOperation.m_pDelegatePerform += PerformNextMoveOperation;
	}

	void PerformNextMoveOperation( PuzzleNextMoveOperation pNextMoveOperation )
	{
		if ( m_pAllLockWallSet.Count <= 0 )
			return;
		
		if ( m_bDestroyVisibleWhenNoRevealRemaining )
		{
			// Only activated for those levels with reveal view zones. When the level requires us to empty
			// view zone type reveals first, we do that and kill the walls when all layers of a view zone
			// type reveal are gone, but not while there are more layers under. 
			BoardRevealManager revealManager = Puzzle.get.m_pBoardRevealManager;

			if ( revealManager != null )
			{
				// Only grab spots that are not clipped. This means that the wall is not visible to the player, due to
				// being scrolled off screen, if it is not visible it should not be displaced
				List<BoardSpot> validLockWallsToActivate = new List<BoardSpot>();
				foreach ( BoardSpot pLockWall in m_pAllLockWallSet ) 
				{
					if (pLockWall.isScrollClipped)
					{
						continue;
					}

					// One visible wall still over a reveal cancels the whole batch, so the walls
					// fall together or not at all. Clipped walls are skipped first, so a reveal
					// under an off-screen wall never blocks them.
					if ( revealManager.IsCoordinateHoldingReveal( pLockWall.coordinates ) )
					{
						// if we are here, there is at least one spot that still has a reveal, so we stop trying to kill walls.
						validLockWallsToActivate.Clear();
						break;
					}

					validLockWallsToActivate.Add( pLockWall );
				}
				
				if ( validLockWallsToActivate.Count > 0 )
				{
					// if we are here, it means that the reveal is empty.
					StartCoroutine( crDestroyWallsSequence( pNextMoveOperation, validLockWallsToActivate ));
					// Reset only in OnEnable, so it stays true for the rest of the level once set.
					DidDestroyWalls = true;
				}
			}
		}
		else if ( ObjectiveManager.get.IsComplete && m_pAllLockWallSet.Count > 0 )
		{
			// Destroy walls whenever the Reveals Objective is complete, as long as there are some walls to destroy
			List<BoardSpot> pDestroyList = new List<BoardSpot>();

			foreach ( BoardSpot pLockWall in m_pAllLockWallSet ) 
			{
				if (pLockWall.isScrollClipped)
				{
					continue;
				}

				pDestroyList.Add( pLockWall );
			}

			if (m_pAllLockWallSet.Count > 0)
			{
				StartCoroutine(crDestroyWallsSequence(pNextMoveOperation, pDestroyList));
			}
		}
	}

	IEnumerator crDestroyWallsSequence( PuzzleNextMoveOperation pNextMoveOperation, List<BoardSpot> pDestroyList )
	{
		// The hold keeps the next-move operation waiting until RemoveHold. If the coroutine stops
		// before the end, the hold is never released.
		pNextMoveOperation.AddHold();

		// Total time is 0.5 s, then 0.05 s per wall, then 0.25 s; four walls take about 0.95 s.
		yield return new WaitForSeconds(0.5f);

		foreach(BoardSpot pBoardSpot in pDestroyList)
		{
			// Render the block as dead
			pBoardSpot.SetLockWallValue(0);
			
			// simulate a removal
			SubsystemContainerSingleton<GameSystems>.
				Get<IAudioManager>().PlaySFX( "sfx_wall_dirt_remove", SFXFlags.None );
			yield return new WaitForSeconds(0.05f);
		}

		yield return new WaitForSeconds(0.25f);

		pNextMoveOperation.RemoveHold();
	}
}
