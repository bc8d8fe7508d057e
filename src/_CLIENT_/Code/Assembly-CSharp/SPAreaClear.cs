/*
 * Clears a square of board spots around the piece, twice in a row. Each pass plays the base
 * class's activate and trigger effects and then hits every spot in the square through
 * crDoAreaHits. It then waits for the piece's effects before starting the next pass. Subclasses
 * can change the radius, the delay between passes and the achievement hook. They can also supply a
 * board cell whose fill is held during a user-triggered pass.
 */
using System.Collections;
using UnityEngine;

public class SPAreaClear : SpecialPiece
{
	protected virtual int GetRadius()
	{
		return Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.m_AreaClear.m_Radius;
	}
	
	protected virtual float GetSecondaryClearDelay()
	{
		return Puzzle.get.puzzleLevelGameRes.m_SpecialPieceInfo.m_AreaClear.m_SecondaryClearDelay;
	}

	protected virtual void UpdateAchievement()
	{
	}

	protected override IEnumerator crHitSpecialPiece(PuzzlePieceMod ppm, Puzzle puzzle, bool bUserTriggered, bool bReuse)
	{
		this.StartSpecialPieceStuff();
		int nRadius = GetRadius();
		// The area is cleared twice; the delay between passes runs only once, because the last
		// pass skips it.
		int nNumRepeats = 2;
		UpdateAchievement();
		for (int i = 0; i < nNumRepeats; i++)
		{
			// Only user-triggered hits can hold a cell, and the base GetBoardCellToHold returns
			// null, so a hold happens only when a subclass overrides it.
			BoardCell cellToHold = !bUserTriggered ? null : GetBoardCellToHold();
			if (cellToHold != null)
			{
				cellToHold.AddFillHold();
			}
			
			// The origin is read before the activate and trigger effects are awaited, so each pass
			// hits around the spot the piece had when that pass began.
			BoardSpot vExplodeOrigin = CalcExplodeOrigin();
			yield return base.StartCoroutine(this.crActivate(bUserTriggered));
			yield return base.StartCoroutine(this.crTrigger(false));
			ppm.puzzlePiece.scoreCounted = false;
			yield return base.StartCoroutine(crDoAreaHits(this.m_pp, vExplodeOrigin, nRadius));
			yield return base.StartCoroutine(this.crWaitForDestroy(ppm, puzzle, bUserTriggered, bReuse));
			
			if (cellToHold != null)
			{
				cellToHold.RemoveFillHold();
			}
			
			if( i < nNumRepeats - 1 )
			{
				yield return new WaitForSeconds(GetSecondaryClearDelay());
				
				// The next pass recomputes its origin from boardSpotNearest, so it waits until the
				// piece has stopped moving.
				while( m_pp.IsMoving)
				{
					yield return null;
				}
			}
		}
		this.FinishSpecialPieceStuff(true);
		yield break;
	}

	BoardSpot CalcExplodeOrigin()
	{
		// Prefers the nearest spot and falls back to boardSpot when boardSpotNearest is null.
		BoardSpot vOrigin = this.m_pp.boardSpotNearest ?? this.m_pp.boardSpot;
		return vOrigin;
	}
	
	protected virtual BoardCell GetBoardCellToHold()
	{
		return null;
	}

	public static IEnumerator crDoAreaHits(PuzzlePiece pp, BoardSpot pOrigin, int nRadius)
	{
		CRPair oOrigin = pOrigin.coordinates;
		Puzzle.HitInfo pHitInfo = new Puzzle.HitInfo(0, 0f, false, false, pOrigin.frosted, false);
		pHitInfo.m_eSource = Puzzle.HitInfo.Source.ComboAreaClear;
		// The area is a square, not a circle: radius 1 around col 4, row 3 covers rows 2–4 and
		// cols 3–5, nine spots. Coordinates for which GetBoardSpot returns null are skipped.
		int nRowMin = oOrigin.row - nRadius;
		int nRowMax = oOrigin.row + nRadius;
		int totalScore = 0;
		PuzzlePiece.eMatchingPieceType matchingType = PuzzlePiece.eMatchingPieceType.none;
		if (pp != null)
		{
			matchingType = pp.m_MatchingPieceType;
		}
		for (int nRow = nRowMin; nRow <= nRowMax; nRow++)
		{
			int nColMin = oOrigin.col - nRadius;
			int nColMax = oOrigin.col + nRadius;
			for (int nCol = nColMin; nCol <= nColMax; nCol++)
			{
				BoardSpot pBoardSpot = Puzzle.get.GetBoardSpot(new CRPair(nCol, nRow));
				if (pBoardSpot != null)
				{
					if (pBoardSpot.puzzlePiece != null && pBoardSpot.puzzlePiece.CanDestroy)
					{
						pBoardSpot.puzzlePiece.SetDestroyedByPieceModAndType(PuzzlePieceMod.eTypes.Bomb, matchingType);
						totalScore += Puzzle.get.PuzzlePieceApplyScore(pBoardSpot.puzzlePiece, false);
					}
					// Every existing spot is hit, even one with no destroyable piece; destroyable
					// pieces are first tagged as bomb-destroyed and their score is added to the
					// total.
					Puzzle.get.HitBoardSpot(pBoardSpot, pHitInfo, false);
				}
			}
		}
		// One score pop shows the sum for the whole area.
		Puzzle.get.PlayScorePop(pp, totalScore);
		yield break;
	}
}
