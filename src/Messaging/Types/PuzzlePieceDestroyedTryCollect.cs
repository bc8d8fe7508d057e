/*
 * Carries the same piece and PuzzlePieceDestroyed.types pair as PuzzlePieceDestroyed, but as a
 * separate event type.
 */
using UnityEngine;

public class PuzzlePieceDestroyedTryCollect : ZGameEvent
{
	public PuzzlePieceDestroyedTryCollect ( PuzzlePiece Piece, PuzzlePieceDestroyed.types t )
	{
		pp = Piece;
		type = t;
	}

	public PuzzlePiece pp { get; private set; }
	public PuzzlePieceDestroyed.types type { get; private set; }
}
