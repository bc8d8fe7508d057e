#define ENABLE_LOG_INFO
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SPParakeet : SpecialPiece
{
	/// <summary>
	/// Only the match type is copied from matchPiece onto this piece.
	/// </summary>
	public void SetEffectColor(PuzzlePiece matchPiece)
	{
		m_pp.m_MatchingPieceType = matchPiece.m_MatchingPieceType;
	}


	protected override IEnumerator crHitSpecialPiece(PuzzlePieceMod ppm, Puzzle puzzle, bool bUserTriggered, bool bReuse)
	{
		StartSpecialPieceStuff();

		// Move to the unoccluded layer so this effect can appear above other board states, like chains.
		// Don't bother restoring the layer since the piece will be destroyed (some sp's don't cause destruction)
		Puzzle.get.ChangeToUnoccludedLayer(m_pp.gameObject);

		// if the current ppm will not destroy itself, then we'll do a delayed, extra autosupercombo check
		PuzzlePieceMod.eTypes ePPMType = ppm.m_Type;
		// Only these three radial types get the extra combo after targeting.
		bool bShouldDoExtraSuperCombo = false;
		switch(ePPMType)
		{
			case PuzzlePieceMod.eTypes.RadialAIWithRowClear:
			case PuzzlePieceMod.eTypes.RadialAIWithColumnClear:
			case PuzzlePieceMod.eTypes.RadialAIWithBomb:
				bShouldDoExtraSuperCombo = true;
				break;
		}
		
		// keep a reference around to safely check postcondition
		PuzzlePiece pp = m_pp;
		// the super combo piece
		yield return StartCoroutine(crActivate(bUserTriggered));

		// raise SP activated event
		ZEventSystem.Raise(new PuzzlePieceModActivatedEvent(pp == null ? null : pp.boardSpot, ppm.m_Type));
		// The activated event above is still raised with a null spot, but nothing further runs
		// once the piece is gone.
		if(pp == null)
		{
			FinishSpecialPieceStuff(false);
			yield break;
		}

		PieceAITargeter pSetupComponent = pp.GetComponent<PieceAITargeter>();
		// A power of N spawns N-1 copies; for example, a power of 3 makes two. Each copy takes
		// this piece's prefab and color, gets a Match_Square powerup mod, and is hit at once.
		if(pSetupComponent.m_nPower > 1)
		{
			// make a new piece of the same color
			PuzzlePiece.eMatchingPieceType eMatchingPieceType = pp.m_MatchingPieceType;
			CommonLevelSetRes.ePrefabTypes ePrefabType = CommonLevelSetRes.ePrefabTypes.Invalid;
			MatchThree.EMatchType eMatchType = MatchThree.EMatchType.Match_Square;
			PuzzlePiece pNewPiecePrefab = Puzzle.get.GetPowerupPrefab(eMatchType, eMatchingPieceType, out ePrefabType);
			// The powerup prefab only decides whether copies are made; each copy is built from
			// pp.prefab.
			if(pNewPiecePrefab != null)
			{
				for(int i = 0; i < (pSetupComponent.m_nPower-1); ++i)
				{
					// Don't create on the BoardCell, that draws the piece behind the board border
					PuzzlePiece pNewPiece = Puzzle.get.MakePieceOffBoard(pp.prefab, pp.coordinates);
					pNewPiece.AssignPrefab(pp.prefab);
					PieceAITargeter pNewAITargeter = pNewPiece.gameObject.GetComponent<PieceAITargeter>();
					pNewAITargeter.SetupForPieceType(eMatchingPieceType);
					GameObject specialPiece = Puzzle.get.GetPowerupMod(eMatchType);
					pNewPiece.AttachSpecialPiece(specialPiece);
					SpecialPiece pNewSP = pNewPiece.GetComponentInChildren<SpecialPiece>();
					pNewSP.Hit(pNewPiece.specialPieceLogicMod, Puzzle.get, bUserTriggered, bReuse, 0);
				}
			}
		}

		// trigger the AI to start its targeting routine
		// NOTE: waits until the last children of the targeter has been destroyed before processing further
		yield return StartCoroutine(pSetupComponent.StartTargeting(puzzle, bUserTriggered));

		// targeting routine SPECIFIC action done here (after all children AI's destroyed)
		if( (bShouldDoExtraSuperCombo) && (pSetupComponent.IsTargetingIceBlock) )
		{
			bShouldDoExtraSuperCombo = false;
		}
		if(bShouldDoExtraSuperCombo)
		{
			pp.TempSetNearestOnly();
			// The extra combo is a second activation, so the special-piece bookkeeping is started
			// again.
			StartSpecialPieceStuff();
			yield return StartCoroutine(crDoExtraSuperCombo(ppm, puzzle, bUserTriggered, bReuse));
		}

		FinishSpecialPieceStuff(pSetupComponent.IsTargetingIceBlock);
	}


	IEnumerator crDoExtraSuperCombo(PuzzlePieceMod ppm, Puzzle puzzle,
		bool bUserTriggered, bool bReuse)
	{
		switch(ppm.m_Type)
		{
			case PuzzlePieceMod.eTypes.RadialAIWithRowClear:
			case PuzzlePieceMod.eTypes.RadialAIWithColumnClear:
			{
				bool bRow = (ppm.m_Type == PuzzlePieceMod.eTypes.RadialAIWithRowClear);
				// Collects the cells that the line clear puts fill holds on. The holds are
				// released only after crWaitForDestroy, so refilling waits until the piece is
				// gone.
				HashSet<BoardCell> pBoardCellHolds = new HashSet<BoardCell>();
				{
					// The origin is read before activation and kept for the clear.
					BoardSpot pOrigin = m_pp.boardSpotNearest;
					yield return StartCoroutine(crActivate(bUserTriggered));
					yield return StartCoroutine(crTrigger(false));
					yield return StartCoroutine(SPLineClear.crLineClear(ppm, pOrigin, bRow, pBoardCellHolds));
				}
				yield return StartCoroutine(crWaitForDestroy(ppm, puzzle, bUserTriggered, bReuse));
				// Release all the fill holds
				foreach(var pBoardCell in pBoardCellHolds)
				{
					pBoardCell.RemoveFillHold();
				}
				break;
			}
			case PuzzlePieceMod.eTypes.RadialAIWithBomb:	// Targeter uses the SplitAlgorithm, which isn't independent of the underlying piece
			{
				BoardSpot pOrigin = m_pp.boardSpotNearest;
				yield return StartCoroutine(crActivate(bUserTriggered));
				yield return StartCoroutine(crTrigger(false));
				yield return StartCoroutine(SPAreaClear.crDoAreaHits(m_pp, pOrigin, 1));
				yield return StartCoroutine(crWaitForDestroy(ppm, puzzle, bUserTriggered, bReuse));
				break;
			}
		}
	}


}
