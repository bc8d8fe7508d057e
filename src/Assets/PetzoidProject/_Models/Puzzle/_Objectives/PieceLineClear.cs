/*
 * Sets a line-clear piece's sprite from the row-clear list or the column-clear list, depending on
 * whether the piece has the row-clear mod. The matching type's integer value is the index, and the
 * type is then passed on as the piece's FX colour.
 */
using UnityEngine;

public class PieceLineClear : MonoBehaviour {
    public SpriteRenderer m_SpriteRenderer;

    public void SetupForPieceType(PuzzlePiece.eMatchingPieceType eType) {
        int nType = (int)eType;
        // The index must fit both lists, so a type beyond either list keeps the current sprite.
        bool bValid = nType >= 0 && nType < Puzzle.get.puzzleLevelGameRes.m_RowClearSprites.Count && nType < Puzzle.get.puzzleLevelGameRes.m_ColumnClearSprites.Count;

        PuzzlePiece pPuzzlePiece = gameObject.GetComponent<PuzzlePiece>();

        if (bValid) {
            if(pPuzzlePiece.HasMod(PuzzlePieceMod.eTypes.RowClear)) {
                m_SpriteRenderer.sprite = Puzzle.get.puzzleLevelGameRes.m_RowClearSprites[nType];
            } else {
                m_SpriteRenderer.sprite = Puzzle.get.puzzleLevelGameRes.m_ColumnClearSprites[nType];
            }            
        }
        if(pPuzzlePiece != null) {
            pPuzzlePiece.ChangeFXColor(eType);
        }
        
    }
}
