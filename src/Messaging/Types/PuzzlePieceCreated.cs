/*
 * Event message carrying the PuzzlePiece that was just created.
 */
using UnityEngine;

public class PuzzlePieceCreated : ZGameEvent
{
	public PuzzlePieceCreated ( PuzzlePiece Piece )
	{
		pp = Piece;
	}

	public PuzzlePiece pp { get; private set; }
}
