/*
 * Event message carrying a PuzzlePiece that is about to die.
 */
using UnityEngine;

public class PuzzlePieceWillDieEvent : ZGameEvent
{
	public PuzzlePieceWillDieEvent ( PuzzlePiece Piece )
	{
		pp = Piece;
	}
	
	public PuzzlePiece pp { get; private set; }
}
