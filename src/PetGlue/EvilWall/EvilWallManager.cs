/*
 * Decides once per next-move operation whether to grow a new wall next to the existing ones. After
 * any Mega wall has appeared, it also levels up a one-hit wall. It tracks live walls through the
 * EvilWall created, hit and destroyed events, and any hit or destroy marks the round as cleared,
 * which suppresses creation at the next PerformNextMoveOperation. Creation runs as a coroutine.
 * The coroutine holds the next-move operation, rebuilds potential moves and scores the eligible
 * neighbours of all walls, then places a Normal wall on the best one. PerformNextMoveOperation
 * runs only after AttachNextMoveOperation has subscribed it to an operation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using leash.core.behaviour;
using zUnity;
using leash.core.logging;

public class EvilWallManager : BaseBehaviour
{
    public class RequestCreationEvent : ZGameEvent
    {
        public RequestCreationEvent(PuzzlePreEnableNextMoveCheckEvent pPNE)
        { m_pPNE = pPNE; }
        public PuzzlePreEnableNextMoveCheckEvent m_pPNE { get; private set; }
    }

    /// <summary>
    /// Round state shared by the event handlers and the creation logic.
    /// </summary>
    class TypeInfo
	{
		public HashSet<EvilWall>	m_pWallSet = new HashSet<EvilWall>();
		/// <summary>
		/// Set by the hit and destroy handlers; read and reset by PerformNextMoveOperation.
		/// </summary>
		public bool					m_bClearedThisRound;
		public bool					m_bNeedCreationThisRound;
		/// <summary>
		/// Last spot that received a wall; candidates adjacent to it get a score bonus.
		/// </summary>
		public BoardSpot			m_pLastGeneratedSpot;
	}

	TypeInfo	m_EvilWallInfo = new TypeInfo();

	/// <summary>
	/// Latched true by the first Mega wall created. No code in this class sets it back to false.
	/// </summary>
	bool m_UseMegaEvilWallLogic = false;
	/// <summary>
	/// Refilled on each creation pass with one-hit walls that may be leveled up.
	/// </summary>
	List<EvilWall> m_PotentialWallsToIncreaseLevel = new List<EvilWall>();

	// ---------------------------------------------
	// PRIVATE FUNCTIONS
	// ---------------------------------------------
	EvilWallManager() : base(LogGroups.Game, MakeName<EvilWallManager>() )
	{}

    public void AttachNextMoveOperation(PuzzleNextMoveOperation pNextMoveOperation)
    {
        pNextMoveOperation.m_pDelegatePerform += PerformNextMoveOperation;
    }


	ZEventBank m_EventBank;
	void OnEnable()
	{
		// Listeners exist only between OnEnable and OnDisable, so walls created while this
		// component is disabled are not tracked.
		m_EventBank = new ZEventBank( 
			  ZEventBank.Listener<EvilWall.CreatedEvent>( OnWallCreated )
			, ZEventBank.Listener<EvilWall.HitEvent>( OnWallHit )
			, ZEventBank.Listener<EvilWall.DestroyedEvent>( OnWallDestroyed )
		);
	}

	void OnDisable()
	{
		if (m_EventBank != null)
		{
			m_EventBank.RemoveAll();
			m_EventBank = null;
		}
	}

	public void SetExternallyHandled( bool bExternallyHandled )
    {
    }
    
    void OnWallCreated(EvilWall.CreatedEvent e)
    {
        EvilWall pWall = e.m_pEvilWall;
	    // The HashSet ignores a duplicate creation event for the same wall.
	    m_EvilWallInfo.m_pWallSet.Add(pWall);

		if (pWall.m_EvilWallType == EvilWall.Type.Mega)
		{
			m_UseMegaEvilWallLogic = true;
		}
	 }


    void OnWallHit( EvilWall.HitEvent e )
	{
        Log.Info("OnWallHit", "Evil Wall Hit");
        // A hit that does not destroy the wall still counts as clearing this round.
        m_EvilWallInfo.m_bClearedThisRound = true;
	}

	void OnWallDestroyed( EvilWall.DestroyedEvent e )
	{
		EvilWall pWall = e.m_pEvilWall;
		// The wall leaves the set when its knockout starts, not when its GameObject is finally
		// destroyed.
		m_EvilWallInfo.m_pWallSet.Remove( pWall );

	    Log.Info("OnWallDestroyed", "Evil Wall Destroyed");

	    m_EvilWallInfo.m_bClearedThisRound = true;
	}

	/// <summary>
	/// With no walls on the board nothing spawns, since new walls only grow next to existing ones.
	/// For example, if walls exist and none was hit since the last call, a wall is created; if one
	/// was hit, creation is skipped and the flag resets for the next round.
	/// </summary>
	void PerformNextMoveOperation( PuzzleNextMoveOperation pNextMoveOperation )
	{
		bool bCreate = false;

		m_EvilWallInfo.m_bNeedCreationThisRound = false;
		if(m_EvilWallInfo.m_pWallSet.Count > 0)
		{
			bCreate = ! m_EvilWallInfo.m_bClearedThisRound;
			m_EvilWallInfo.m_bClearedThisRound = false;

			Log.Info("PerformNextMoveOperation", "Create New Evil wall {0}", bCreate);
		
			if(bCreate)
			{
				m_EvilWallInfo.m_bNeedCreationThisRound = true;
			    StartCoroutine(crCreateWalls( pNextMoveOperation ));
			}
		}
	}

	IEnumerator crCreateWalls( PuzzleNextMoveOperation pNextMoveOperation )
	{
		// The hold stops the next-move operation from finishing until RemoveHold at the end of
		// this coroutine.
		pNextMoveOperation.AddHold();

		yield return new WaitForSeconds( 0.2f );

		StartCoroutine( Puzzle.get.MatchThree_crBuildPotentialMoves(100) );
		// The potential-move build runs as its own coroutine, so this loop polls once per frame
		// until it finishes.
		while (Puzzle.get.IsBuildingPotentialMoves())
		{
			yield return null;
		}

		var pAllPotentialMatchBoardSpotSet = Puzzle.get.CalcAllPotentialMatchBoardSpotSet();

		m_PotentialWallsToIncreaseLevel.Clear();

		// One-hit candidates are gathered before the new wall is placed.
		if (m_UseMegaEvilWallLogic)
		{
			// Find existing one-hit wall for the level-up option
			m_PotentialWallsToIncreaseLevel.AddRange( 
				m_EvilWallInfo.m_pWallSet.Where( wall => wall.RemainingHits == 1 ) );
		}

		BoardSpot pBS = CalcBestWallSpot(pAllPotentialMatchBoardSpotSet);
		// Placement is skipped when no neighbour qualifies, but the level-up below can still
		// happen.
		if (pBS != null)
		{
			CreateEvilWallAt(pBS);
		}

		m_EvilWallInfo.m_bNeedCreationThisRound = false;

		// Level up a random existing one-hit wall
		if (m_PotentialWallsToIncreaseLevel.Count > 0)
		{
			// One candidate is chosen through the puzzle's random sequence.
			EvilWall evilWallToIncrease = m_PotentialWallsToIncreaseLevel[ PuzzleRandomNumberSequence.Get().Range(0, m_PotentialWallsToIncreaseLevel.Count) ];
			evilWallToIncrease.IncreaseLevel();
		}

		pNextMoveOperation.RemoveHold();
	}

	public void CreateEvilWallAt(BoardSpot pBS)
    {
        Log.Info("CreateEvilWallAt", "Evil Wall Created location={0}", pBS.coordinates );

        // ants were obscuring evil walls under certain conditions, so
        // if we're going to place a wall, we should kill the ants under it. 
        // I made this a "silent" die rather than edit the ant die animation/vfx
        // so it has no cost and is a generic option for other pieces then in the future. 
        // (I thought it was better than having a bunch of rotten ant piece animations
        // or rotten code that would have been ant die specific)
        // it causes good feedback to the user, shows the insect smother effect
        // and the rendererer now works properly, showing the wall even over the insect.
        // alterantive would happen in Puzze.cs right after this, when it swaps other pieces
        // away so they don't overlap the wall
        if (pBS.puzzlePiece != null)
        {
            pBS.puzzlePiece.m_DieMode = PuzzlePiece.eDieModes.silent;
            pBS.puzzlePiece.Die(PuzzlePieceDestroyed.types.normal);
        }

		m_EvilWallInfo.m_pLastGeneratedSpot = pBS;
        pBS.InitializeEvilWall(EvilWall.Type.Normal);
    }

    public BoardSpot CalcBestWallSpot( HashSet<BoardSpot> pAllPotentialMatchBoardSpotSet )
    {
        // The last spot is forgotten once its wall is gone, so the adjacency bonus only follows a
        // wall that is still standing.
        if (m_EvilWallInfo.m_pLastGeneratedSpot != null && m_EvilWallInfo.m_pLastGeneratedSpot.SquirrelWall == null)
            m_EvilWallInfo.m_pLastGeneratedSpot = null;

        // A spot bordering two walls is scored only once.
        HashSet<BoardSpot> pFoundSet = new HashSet<BoardSpot>();

		m_pScoredSpotList.Clear();

        foreach (EvilWall pWall in m_EvilWallInfo.m_pWallSet)
        {
            CRPair nBasePos = pWall.GetBoardSpot().coordinates;
            foreach (CRPair nAdjPos in CRPair.m_Sides)
            {
                BoardSpot pBS = Puzzle.get.GetBoardSpot(nAdjPos + nBasePos);
                if (pBS == null)
                    continue;
                if (pFoundSet.Contains(pBS))
                    continue;
                pFoundSet.Add(pBS);
                // A candidate must be on the board, movable, not scroll-clipped, and occupied by a
                // piece that is not nonmatching.
                if (
                    pBS.offBoard == true
                    || pBS.moveable == false
                    || pBS.isScrollClipped == true
                    || pBS.puzzlePiece == null
                  
                    )
                    continue;

                if (pBS.puzzlePiece != null && pBS.puzzlePiece.m_MatchingType == PuzzlePiece.eMatchingTypes.nonmatching)
                    continue;

                var pScoreData = new ScoredSpot();
                pScoreData.m_pBS = pBS;
				if (m_UseMegaEvilWallLogic)
				{
					pScoreData.m_nPrioritySatisfied = CalcPrioritySatisfiedMegaEvil(pBS, pAllPotentialMatchBoardSpotSet);
				}
				else
				{
					pScoreData.m_nPrioritySatisfied = CalcPrioritySatisfiedNormal(pBS, pAllPotentialMatchBoardSpotSet);
				}
				pScoreData.m_nScoreWithinPriority = GetScoreWithinPriority(pBS, m_EvilWallInfo.m_pLastGeneratedSpot);
                m_pScoredSpotList.Add(pScoreData);
            }
        }
		if (m_pScoredSpotList.Count > 0)
		{
			// Sorted by priority ascending, then by score descending, so the lowest priority
			// number wins. Under normal logic, a plain piece (2) beats a special piece (3).
			// Between two plain pieces, one adjacent to the last wall scores at least 100 and
			// always beats a non-adjacent one, which scores at most 50.
			m_pScoredSpotList.Sort(delegate(ScoredSpot pData1, ScoredSpot pData2)
			{
			    if (pData1.m_nPrioritySatisfied < pData2.m_nPrioritySatisfied) return -1;
			    if (pData1.m_nPrioritySatisfied > pData2.m_nPrioritySatisfied) return 1;
			    return (pData2.m_nScoreWithinPriority.CompareTo(pData1.m_nScoreWithinPriority));
			}
			);
			// Returns null when no neighbour qualifies.
			return m_pScoredSpotList[0].m_pBS;
		}
        return null;
    }

	int CalcPrioritySatisfiedNormal( BoardSpot pBS, HashSet<BoardSpot> pAllPotentialMatchBoardSpotSet)
	{
		if (pBS.puzzlePiece == null)
		{
			return 1;
		}

		SpecialPiece pSC = pBS.puzzlePiece.specialPiece;
		if (pSC == null)
		{
			return 2;
		}

		return 3;
	}

	/// <summary>
	/// Lower numbers are preferred: row or column clears (1), RadialAI (2), Bomb (3), ColorBomb
	/// (4), ColorChanger (5). After those come spots in a potential match (6), then other pieces
	/// (7). A special piece whose mod type is not listed falls through to the potential-match
	/// check.
	/// </summary>
	int CalcPrioritySatisfiedMegaEvil( BoardSpot pBS, HashSet<BoardSpot> pAllPotentialMatchBoardSpotSet)
	{
		SpecialPiece pSC = null;
		if (pBS.puzzlePiece != null)
		{
			pSC = pBS.puzzlePiece.specialPiece;
		}

		if (pSC != null)
		{
			PuzzlePieceMod modType = pSC.GetComponent<PuzzlePieceMod>();

			switch (modType.m_Type)
			{
			    case PuzzlePieceMod.eTypes.RowClear:
			    case PuzzlePieceMod.eTypes.ColumnClear:
			    {
			        return (1);
			    }
			    case PuzzlePieceMod.eTypes.RadialAI:
			    {
			        return (2);
			    }
			    case PuzzlePieceMod.eTypes.Bomb:
			    {
			        return (3);
			    }
			    case PuzzlePieceMod.eTypes.ColorBomb:
			    {
			        return (4);
			    }
			    case PuzzlePieceMod.eTypes.ColorChanger:
			    {
			        return (5);
			    }
			}
		}

		if (pAllPotentialMatchBoardSpotSet != null)
		{
			if (pAllPotentialMatchBoardSpotSet.Contains(pBS))
			{
				return (6);
			}
		}

		if (pBS.puzzlePiece != null)
		{
			return (7);
		}

		return (8);
	}

	/// <summary>
	/// The score is a contiguity bonus of 100 for spots next to the last wall, plus a random amount
	/// bounded by 50.
	/// </summary>
	int GetScoreWithinPriority(BoardSpot pBS, BoardSpot pLastGeneratedSpot)
	{
		int nScore = 0;

		if (pLastGeneratedSpot != null)
		{
			if (pBS.coordinates.IsAdjacent(pLastGeneratedSpot.coordinates))
			{
				nScore += m_nScoreWithinPriorityContiguousMod;
			}
		}

		nScore += PuzzleRandomNumberSequence.Get().Range(0, m_nScoreWithinPriorityRandomModBound);

		return nScore;
	}

	public class ScoredSpot
	{
		public int m_nPrioritySatisfied;
		public int m_nScoreWithinPriority;
		public BoardSpot m_pBS;
	};

	int m_nScoreWithinPriorityContiguousMod = 100;
	int m_nScoreWithinPriorityRandomModBound = 50;
	/// <summary>
	/// Reused on every call to avoid reallocating the candidate list.
	/// </summary>
	List<ScoredSpot> m_pScoredSpotList = new List<ScoredSpot>(96);
}
