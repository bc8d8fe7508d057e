using UnityEngine;

/// <summary>
/// Piece behavior for Area Clear powerup piece.
/// </summary>
public class PieceAreaClear : MonoBehaviour
{
	/// Sprite Renderer for piece.
	public SpriteRenderer m_SpriteRenderer;

	/// <summary>
	/// Sets the PuzzlePieceType.
	/// </summary>
	/// <param name="eType">e type.</param>
	public void SetupForPieceType( PuzzlePiece.eMatchingPieceType eType )
	{
		// Out-of-range types keep the current sprite, but the FX color is still changed below.
		int nType = (int)eType;
		if ( m_SpriteRenderer != null
			&& nType >= 0
				    && nType < Puzzle.get.puzzleLevelGameRes.m_TempAreaClearSprites.Count )
		{
			// Get Sprite for Type
			Sprite pAreaClearImage = Puzzle.get.puzzleLevelGameRes.m_TempAreaClearSprites[ nType ];
			m_SpriteRenderer.sprite = pAreaClearImage;
		}

		// get fx color
		PuzzlePiece pPuzzlePiece = gameObject.GetComponent<PuzzlePiece>();
		if ( pPuzzlePiece != null )
		{
			pPuzzlePiece.ChangeFXColor( eType );
		}
	}
}
