/*
	SPPowerupHammer is designed specifically for hitting the board spot of the tile,
	AND ONLY the board spot the parent piece hits.
 */

using UnityEngine;
using System.Collections;

public class SPPowerupHammer : SpecialPiece
{
	protected override IEnumerator crHitSpecialPiece(PuzzlePieceMod ppm, Puzzle puzzle, bool bUserTriggered, bool bReuse)
	{
		StartSpecialPieceStuff();
		yield return StartCoroutine(crActivate(bUserTriggered));
		yield return StartCoroutine(crTrigger(false));

		// Defaults to the mod's own spot. An attached piece's nearest spot is preferred, then its
		// current spot.
		BoardSpot pOrigin = ppm.boardSpot;
		// Make sure we use the cell our puzzle piece is on, because this piece is copied, powerup is on ice
		if(ppm.puzzlePiece != null)
		{
			pOrigin = ppm.puzzlePiece.boardSpotNearest ?? ppm.puzzlePiece.boardSpot;
		}
		// The origin's frosted state is carried into the hit.
		Puzzle.HitInfo pHitInfo = new Puzzle.HitInfo(0, 0f, false, false, pOrigin.frosted);

		pHitInfo.m_eSource = Puzzle.HitInfo.Source.PowerupHammer;
		// Pieces hit by the hammer use the flipoff death.
		pHitInfo.m_eOverrideDieMode = PuzzlePiece.eDieModes.flipoff;
		Puzzle.get.HitBoardSpot(pOrigin, pHitInfo, true);

		// A non-powerup piece will kill itself, a hammer will instead die with the puzzle piece
		// destroy that it won't because it's a powerup
		bool bPuzzlePieceKill = (m_pp != null);
		FinishSpecialPieceStuff(bPuzzlePieceKill);

		// If this powerup was not mounted to a physical puzzling piece, destroy it now
		if(!bPuzzlePieceKill)
		{
			ZDestroy.Destroy(ppm.gameObject);
		}
	}	// end of crHitSpecialPiece()

}
