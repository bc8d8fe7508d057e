using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The row clear and column clear special pieces: a hit clears the whole row (RowClear) or column (ColumnClear)
/// through the piece, holding the fill of each cell it clears until the clear is done.
/// </summary>
public class SPLineClear : SpecialPiece
{
	protected override IEnumerator crHitSpecialPiece(PuzzlePieceMod ppm, Puzzle puzzle, bool bUserTriggered, bool bReuse)
	{
		StartSpecialPieceStuff();
		bool bRow = (ppm.m_Type == PuzzlePieceMod.eTypes.RowClear);
		BoardSpot pOrigin = m_pp.boardSpotNearest ?? m_pp.boardSpot;
		HashSet<BoardCell> pBoardCellHolds = new HashSet<BoardCell>();
		yield return StartCoroutine(crActivate(bUserTriggered));
		yield return StartCoroutine(crTrigger(false));
		ppm.puzzlePiece.scoreCounted = false;
		yield return StartCoroutine(crLineClear(ppm, pOrigin, bRow, pBoardCellHolds));
		yield return StartCoroutine(crWaitForDestroy(ppm, puzzle, bUserTriggered, bReuse));
		foreach (BoardCell pBoardCell in pBoardCellHolds)
		{
			pBoardCell.RemoveFillHold();
		}
		FinishSpecialPieceStuff(true);
	}

	/// <summary>
	/// Hits every spot of the row (bRow) or column through pOrigin. Each cell hit gets a fill hold, added to pBoardCellHolds;
	/// the caller removes them when the clear has played out.
	/// </summary>
	public static IEnumerator crLineClear(PuzzlePieceMod ppm, BoardSpot pOrigin, bool bRow, HashSet<BoardCell> pBoardCellHolds)
	{
		Puzzle puzzle = Puzzle.get;
		CRPair oOrigin = pOrigin.coordinates;
		Puzzle.HitInfo pHitInfo = new Puzzle.HitInfo(0, 0f, false, false, pOrigin.frosted, false);
		pHitInfo.m_eSource = Puzzle.HitInfo.Source.ComboLineClear;
		PuzzlePiece pp = (ppm == null) ? null : ppm.puzzlePiece;
		PuzzlePiece.eMatchingPieceType matchingType = (pp == null) ? PuzzlePiece.eMatchingPieceType.none : pp.m_MatchingPieceType;
		PuzzlePieceMod.eTypes eModType = bRow ? PuzzlePieceMod.eTypes.RowClear : PuzzlePieceMod.eTypes.ColumnClear;
		int nCount = bRow ? puzzle.cols : puzzle.rows;
		int totalScore = 0;
		for (int i = 0; i < nCount; i++)
		{
			CRPair cr = bRow ? new CRPair(i, oOrigin.row) : new CRPair(oOrigin.col, i);
			BoardSpot pBoardSpot = puzzle.GetBoardSpot(cr);
			if (pBoardSpot == null)
			{
				continue;
			}
			if (pBoardSpot.boardCell != null && pBoardCellHolds.Add(pBoardSpot.boardCell))
			{
				pBoardSpot.boardCell.AddFillHold();
			}
			if (pBoardSpot.puzzlePiece != null && pBoardSpot.puzzlePiece != pp && pBoardSpot.puzzlePiece.CanDestroy)
			{
				pBoardSpot.puzzlePiece.SetDestroyedByPieceModAndType(eModType, matchingType);
				totalScore += puzzle.PuzzlePieceApplyScore(pBoardSpot.puzzlePiece, false);
			}
			puzzle.HitBoardSpot(pBoardSpot, pHitInfo, false);
		}
		if (pp != null)
		{
			puzzle.PlayScorePop(pp, totalScore);
		}
		yield break;
	}
}
