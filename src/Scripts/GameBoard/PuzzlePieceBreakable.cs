using UnityEngine;

/// <summary>
/// PuzzlePieceBreakable - make puzzle pieces breakable and add effects.
/// </summary>
public class PuzzlePieceBreakable : MonoBehaviour {
	
	public PieceEffect m_BreakEffect = null;

	public bool broken { get; private set; }

	public void Break() {
		// Set before the piece check, so broken reads true even when no PuzzlePiece is present and
		// no effect plays.
		broken = true;
		PuzzlePiece pp = GetComponent<PuzzlePiece>();
		
		if ( pp == null ) {
			return;
		}

		m_BreakEffect.PlayPieceEffect( pp );
	}
}
