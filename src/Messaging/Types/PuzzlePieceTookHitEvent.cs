/*
 * Event message carrying the PuzzlePiece that took a hit, in m_pPuzzlePiece.
 */
using UnityEngine;

public class PuzzlePieceTookHitEvent : ZGameEvent
{
	public PuzzlePieceTookHitEvent( PuzzlePiece Piece )
	{
		m_pPuzzlePiece = Piece;
	}
	
	public PuzzlePiece m_pPuzzlePiece { get; private set; }
}
