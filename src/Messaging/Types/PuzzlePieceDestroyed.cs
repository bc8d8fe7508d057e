/*
 * Event message carrying a destroyed PuzzlePiece and a types value naming how it was removed.
 */
using UnityEngine;

public class PuzzlePieceDestroyed : ZGameEvent
{
	public PuzzlePieceDestroyed ( PuzzlePiece Piece, types t )
	{
		pp = Piece;
		type = t;
	}

	public PuzzlePiece pp { get; private set; }
	public types type { get; private set; }

	public enum types
	{
		normal,
		burned,
		replaced,
		climberExited,
	}
}
