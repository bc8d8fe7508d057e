/*
 * Gives a colour-changer piece its look for a matching piece type. The type's integer value is
 * used as an index into the level's colour-changer sprite list and tint list. Each list is
 * bounds-checked separately, so a type outside one list leaves that part unchanged.
 */
using UnityEngine;

public class PieceColorChanger : MonoBehaviour {
    public SpriteRenderer m_ColorChangeSpriteRenderer;
    public PuzzlePiece.eMatchingPieceType m_eChangeColorAlignment { get; private set; }

    public void SetupForPieceType(PuzzlePiece.eMatchingPieceType eAlignment) {
        PuzzlePiece pPuzzlePiece = gameObject.GetComponent<PuzzlePiece>();
        int nAlignmentId = (int)eAlignment;
        if (nAlignmentId >= 0 && nAlignmentId < Puzzle.get.puzzleLevelGameRes.m_ColorChangerSprites.Count) {
            if (m_ColorChangeSpriteRenderer != null) {
                m_ColorChangeSpriteRenderer.sprite = Puzzle.get.puzzleLevelGameRes.m_ColorChangerSprites[nAlignmentId];
            }
            // The alignment is stored whenever the index fits the sprite list, even when no
            // renderer is set.
            m_eChangeColorAlignment = eAlignment;
        }

        if (nAlignmentId >= 0 && nAlignmentId < Puzzle.get.puzzleLevelGameRes.m_TempColorChangerTints.Count) {
            if (pPuzzlePiece != null) {
                pPuzzlePiece.m_FXColor2 = Puzzle.get.puzzleLevelGameRes.m_TempColorChangerTints[nAlignmentId];
            }
        }

    }
}
