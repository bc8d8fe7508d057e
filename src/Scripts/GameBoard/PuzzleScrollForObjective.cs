/*
 * Scrolls a tall game board vertically so that objective-relevant rows stay in view. Setup fixes
 * the scroll limits and the first framing. crTryScrollForObjective then picks a target bottom row,
 * either from the lowest dropper or from lock-wall logic. StartScrollToFrameBottomRow turns that
 * row into a Y position, and Update tweens towards it each frame. The border objects are shown or
 * hidden according to whether more board lies beyond each edge.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using leash.core.logging;

public class PuzzleScrollForObjective : MonoBehaviour
{
	public AnimationCurve m_TweenCurve = AnimationCurve.EaseInOut(0.0f,0.0f,1.0f,1.0f);
	public GameObject m_TopBorder = null;
	public GameObject m_BottomBorder = null;
	public GameObject m_BoardStencilObjectiveIndicatorContainer = null;
	public float m_SpeedUpAnimationUnderScrollDelta = 2.0f;
	public float m_SpeedUpAnimationFactor = 2.0f;

	// runtime data
	private float m_fTimeScale = 1.0f; // speeds up animation for shorter scrolls

	private Vector3 m_vFrom;
	private Vector3 m_vTo;
	private bool m_bAnimating;
	private float m_fAnimationRunTime;
	private float m_fMaxY;
	private float m_fMinY;
	
	private int m_nTotalHeight;
	private int m_nVisibleRowHeight;
	/// <summary>
	/// Starts at 0, so a first request for bottom row 0 starts no tween.
	/// </summary>
	private int m_nCurrentFrameBottomRowTarget;
	private float m_RowSpacing;
	private Transform[] m_pIndicators = null;


	public CRPair TopLeftVisibleCell{get; private set;}
	public bool IsAnimating()
	{
		return m_bAnimating;
	}
	


	public void Setup(int nTotalHeight, float rowSpacing, int nVisibleRowHeight)
	{
		SetupIndicators();

		m_nTotalHeight = nTotalHeight;
		m_nVisibleRowHeight = nVisibleRowHeight;
		m_RowSpacing = rowSpacing;

		m_fMaxY = base.gameObject.transform.position.y;
		// Example: with 20 total rows, 9 visible and a spacing of 1, minY is maxY minus 11. The
		// board can move down by 11 rows' worth of distance from its starting height.
		m_fMinY = m_fMaxY - ((m_nTotalHeight-m_nVisibleRowHeight) * m_RowSpacing);

        // Framing row visible-1 yields maxY-(total-visible)*spacing, which equals m_fMinY, so the
        // board starts showing its first rows.
        StartScrollToFrameBottomRow (m_nVisibleRowHeight - 1);
	}
	private void SetupIndicators()
	{
		m_BoardStencilObjectiveIndicatorContainer.transform.position = m_TopBorder.transform.position;
		// GetComponentsInChildren lists the container's own Transform first, so column c's
		// indicator is at index c+1.
		m_pIndicators = m_BoardStencilObjectiveIndicatorContainer.GetComponentsInChildren<Transform> ( true );
		foreach(PuzzlePiece pp in Puzzle.get.allPieces)
		{
			Vector3 vTempPosition = m_pIndicators[pp.coordinates.col + 1].position;
			m_pIndicators[pp.coordinates.col + 1].position = new Vector3( pp.gameObject.transform.position.x, vTempPosition.y, vTempPosition.z );
		}
	}

	private void StartTween(Vector3 vFrom, Vector3 vTo)
	{
		m_fAnimationRunTime = 0;
        // clamp
		m_vFrom = new Vector3 (vFrom.x, Mathf.Clamp (vFrom.y, m_fMinY, m_fMaxY), vFrom.z);
		m_vTo = new Vector3 (vTo.x, Mathf.Clamp (vTo.y, m_fMinY, m_fMaxY), vTo.z);

		float distApart = Mathf.Abs (m_vFrom.y - m_vTo.y);
		// Example: with a threshold of 2 and a factor of 2, a scroll of 1.5 units runs the curve
		// twice as fast. With the default 0-to-1 curve it finishes in half a second.
		m_fTimeScale = (distApart > (m_SpeedUpAnimationUnderScrollDelta+0.00001f)) ? 1.0f : m_SpeedUpAnimationFactor;  // speed up animation for short scrolls

		m_bAnimating = true;
	}

	void Update()
	{
		if(IsAnimating())
		{
			m_fAnimationRunTime += Time.deltaTime;

			float tween = m_TweenCurve.Evaluate(m_fAnimationRunTime * m_fTimeScale);

			tween = Mathf.Clamp01(tween);
			Vector3 newPos;

			// Reaching 1 snaps exactly to the target and ends the animation, so a curve that never
			// reaches 1 keeps animating.
			if(tween >= 1.0f)
			{
				m_bAnimating = false;
				newPos = m_vTo;
			}
			else
			{
				newPos = Vector3.Lerp(m_vFrom, m_vTo, tween);
			}

			base.gameObject.transform.position = newPos;
			
			// The top border shows while the board sits above its lowest limit, and the bottom
			// border shows while it sits below its starting height.
			UIGlobal.setActiveSafe(m_TopBorder, base.gameObject.transform.position.y > (m_fMinY + 0.00001f));
			UIGlobal.setActiveSafe(m_BottomBorder, base.gameObject.transform.position.y < (m_fMaxY - 0.00001f));
		}
	}

	private void UpdateIndicators()
	{
		if(ObjectiveManager.get.IsAnyActiveObjectiveDropper)
		{
			UpdateIndicatorsForDroppers();
		}
	}

	private void UpdateIndicatorsForDroppers()
	{
		IEnumerable<PuzzlePiece> droppers = from pp in Puzzle.get.allPieces
			where pp.IsDropper
				select pp;

		if (droppers.Count() == 0)
		{
			return;
		}

		//hide all indicators
		for(int x = 1; x < m_pIndicators.Length; x++)
		{
			UIGlobal.setActiveSafe(m_pIndicators[x].gameObject, false);
		}

		foreach(PuzzlePiece pp in droppers)
		{ 
			if(pp.isScrollClipped)
			{
				Vector3 vBoardStencilObjectiveIndicatorContainer_Position = pp.gameObject.transform.position;
				if( vBoardStencilObjectiveIndicatorContainer_Position.y > m_TopBorder.transform.position.y)
				{
					UIGlobal.setActiveSafe(m_pIndicators[pp.coordinates.col + 1].gameObject, true);
				}
			}
		}
	}



	float CalcPosYToFrameBottomRow(int nRow)
	{
		// Rows count downward, and the last row framed at the bottom gives m_fMaxY. Example: with
		// 20 rows and a spacing of 1, framing row 10 gives maxY minus 9.
		float fNewY = m_fMaxY - ((((m_nTotalHeight - 1) - nRow) * m_RowSpacing));
		return fNewY;
	}



	#region Makers of decisions
	private void ScrollToFrameLowestDropper()
	{
		IEnumerable<PuzzlePiece> droppers =  from pp in Puzzle.get.allPieces
												where pp.IsDropper
													select pp;

		if(droppers.Count() <= 0)
		{
			// With no droppers, the settings value itself is used as the bottom row.
			StartScrollToFrameBottomRow (Puzzle.get.puzzleLevelGameRes.m_ScrollingGameboardSettings.m_NumRowsVisibleBelowLowestDropper);
			return;
		}

		PuzzlePiece lowestDropper = droppers.First();

		foreach(PuzzlePiece pp in droppers)
		{
			// The lowest dropper is the one with the largest row index.
			if(lowestDropper.coordinates.row < pp.coordinates.row)
			{
				lowestDropper = pp;
			}
		}

		int nTargetBottomRow = lowestDropper.coordinates.row + Puzzle.get.puzzleLevelGameRes.m_ScrollingGameboardSettings.m_NumRowsVisibleBelowLowestDropper;
		
		float fNewY = CalcPosYToFrameBottomRow ( nTargetBottomRow );
		
		if(lowestDropper.isScrollClipped == true)
		{
			StartScrollToFrameBottomRow ( nTargetBottomRow );
			return;
		}
		
		// A visible dropper only causes a scroll if the target row lies further down the board
		// than the current framing; otherwise the view is left where it is.
		if(fNewY <= base.gameObject.transform.position.y)
		{
			return;
		}
		
		StartScrollToFrameBottomRow ( nTargetBottomRow );
	}
	
	private enum LockWallState
	{
		CheckHighestClearance,
		CheckReallyLow
	}
	private LockWallState m_eLockWallState = LockWallState.CheckReallyLow;
	
	private void LockWallScrollLogicNormal()
	{
		LockWallManager mgr = Puzzle.get.m_pLockWallManager;
		if (mgr == null || mgr.m_pAllLockWallSet == null)
			return;
		
		if(mgr.m_pAllLockWallSet.Count <= 0)
		{
			return;
		}
		
		BoardSpot bsHighest = null;
		
		foreach(BoardSpot bs in Puzzle.get.m_pLockWallManager.m_pAllLockWallSet)
		{
			// The highest lock wall is the one with the smallest row index.
			if(bsHighest == null || bs.coordinates.row < bsHighest.coordinates.row)
			{
				bsHighest = bs;
			}
		}
		
		// ========================
		// Switch Lock State
		// ========================
		if(m_eLockWallState == LockWallState.CheckReallyLow)
		{
			// In CheckReallyLow, the state switches once fewer than the configured number of rows
			// remain between the highest wall and the framed bottom row. The next block then runs
			// in the same call.
			if(m_nCurrentFrameBottomRowTarget - bsHighest.coordinates.row < Puzzle.get.puzzleLevelGameRes.m_ScrollingGameboardSettings.m_LockWallStartMovingAtNumRowsVisibleBelowHighest)
			{
				m_eLockWallState = LockWallState.CheckHighestClearance;
			}
		}
		
		// ========================
		// Check Highest Clearance
		// ========================
		if(m_eLockWallState == LockWallState.CheckHighestClearance)
		{
			// Picks a bottom row that puts the configured number of rows above the highest wall at
			// the top of the view. Example: wall row 15, 2 rows above and 9 visible gives 21. If
			// the test fails, the state stays CheckHighestClearance for the next call.
			int nTargetRow = bsHighest.coordinates.row - Puzzle.get.puzzleLevelGameRes.m_ScrollingGameboardSettings.m_LockWallNumRowsVisibleAboveHighest + m_nVisibleRowHeight - 1;
			if(nTargetRow > m_nVisibleRowHeight)	// should never go up
			{
				m_eLockWallState = LockWallState.CheckReallyLow;
				
				StartScrollToFrameBottomRow ( nTargetRow );
			}
		}
	}
	
	private void LockWallScrollLogicViewZones()
	{
		LockWallManager mgr = Puzzle.get.m_pLockWallManager;
		if (mgr == null || mgr.m_pAllLockWallSet == null)
			return;
		
		BoardRevealManager revMgr = Puzzle.get.m_pBoardRevealManager;
		if (revMgr == null)
			return;
		
		bool bFoundVisibleLockWalls = false;
		
		foreach(BoardSpot bs in mgr.m_pAllLockWallSet)
		{
			if(bs.isScrollClipped == false)
			{
				bFoundVisibleLockWalls = true;
				break;
			}
		}
		
		// Only runs when every lock wall is scroll-clipped. It frames the bottom row of the first
		// view zone that contains a lock wall still holding a reveal.
		if(!bFoundVisibleLockWalls)
		{
			foreach(PuzzleLevel.BoardRevealViewZone zone in Puzzle.get.puzzleLevelData.PuzzleLevel.m_RevealViewZones)
			{
				CRPair cp1 = new CRPair(zone.m_BoardExtent1);
				CRPair cp2 = new CRPair(zone.m_BoardExtent2);
				if(string.IsNullOrEmpty(zone.m_BoardExtent2))
				{
					// An empty second extent makes the zone a single cell.
					cp2 = cp1;
				}
				
				CRPair cpMin = cp1.Min(cp2);
				CRPair cpMax = cp1.Max(cp2);
				
				bool bFoundLockwallInZone = false;
				foreach(BoardSpot bs in mgr.m_pAllLockWallSet)
				{
					CRPair cp = bs.coordinates;
					if(cp.row >= cpMin.row && 
					   cp.row <= cpMax.row && 
					   cp.col >= cpMin.col && 
					   cp.col <= cpMax.col && 
					   revMgr.IsCoordinateHoldingReveal (bs.coordinates))
					{
						bFoundLockwallInZone = true;
						break;
					}
				}
				
				if(bFoundLockwallInZone)
				{
					StartScrollToFrameBottomRow(cpMax.row);
					break;
				}
			}
		}
		
	}
	
	void StartScrollToFrameBottomRow(int nBottomRow)
	{
		// Clamps to the last row; a negative row is not clamped here, but the tween clamps the Y
		// to m_fMinY.
		nBottomRow = Mathf.Min ( nBottomRow, m_nTotalHeight - 1 );
		
		TopLeftVisibleCell = new CRPair(0, Mathf.Max(0, (nBottomRow - 9 + 1)));
		// Repeated requests for the current target do nothing, even if the board is elsewhere.
		if(m_nCurrentFrameBottomRowTarget != nBottomRow)
		{
			m_nCurrentFrameBottomRowTarget = nBottomRow;
			
			float fNewY = CalcPosYToFrameBottomRow ( nBottomRow );
			
			StartTween(base.gameObject.transform.position, new Vector3( base.gameObject.transform.position.x, fNewY, base.gameObject.transform.position.z ));
		}
	}
	#endregion
	
	
	
	void LockWallScrollingLogic()
	{
        // Any configured reveal view zone switches to the zone-based logic instead of the normal
        // lock-wall logic.
        if (Puzzle.get.puzzleLevelData.PuzzleLevel.m_RevealViewZones.Count > 0)
        {
            LockWallScrollLogicViewZones();
        }
        else
        {
            LockWallScrollLogicNormal();
        }
    }


    // call in puzzleflow when it's appropriate
    public IEnumerator crTryScrollForObjective()
    {
        // Waits for any running scroll to finish both before choosing a target and after starting
        // one, so the caller resumes only once the board has settled.
        while ( IsAnimating () ) {
            yield return null;
        }

        // Dropper objectives take precedence when both dropper and digging objectives are active.
        if ( ObjectiveManager.get.IsAnyActiveObjectiveDropper ) {
            ScrollToFrameLowestDropper();
        }
        else if ( ObjectiveManager.get.IsAnyActiveObjectiveDigging ) {
            LockWallScrollingLogic();
        }
        else {
            StaticLogEmitter.Warning( LogGroups.Game, "PuzzleScrollForObjective", "crTryScrollForObjective", "Attempting to scroll for an unsupported Objective type." );
        }
       
        while ( IsAnimating () ) {
            yield return null;
        }

    }
}
