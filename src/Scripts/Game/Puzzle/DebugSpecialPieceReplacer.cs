/*
 * Debug-menu tool that swaps a chosen board piece for a special or plain colored piece. Enabling
 * registers actions under Puzzle/Add Special Piece and Puzzle/Add Normal Piece. Each action closes
 * the debug menu, stores a base prefab type and a combo prefab type, and subscribes to piece
 * selection. The next selected piece is replaced, after which both types go back to Invalid and
 * the listener is removed.
 */
using UnityEngine;
using leash.core.behaviour;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.ui;

namespace leash.game.puzzle
{
    public class DebugSpecialPieceReplacer : BaseBehaviour
    {
        /// <summary>
        /// Base piece prefab to place; Invalid when no replacement is pending.
        /// </summary>
        private CommonLevelSetRes.ePrefabTypes m_PrefabTypeToAdd = CommonLevelSetRes.ePrefabTypes.Invalid;
        /// <summary>
        /// Combo prefab attached to the new piece; the plain colored actions leave it Invalid.
        /// </summary>
        private CommonLevelSetRes.eComboPrefabTypes m_ComboTypeToAdd = CommonLevelSetRes.eComboPrefabTypes.Invalid;

        public DebugSpecialPieceReplacer() : base(LogGroups.Game, "DebugSpecialPieceReplacer") { }
        
        /// <summary>
        /// The listener stays until a selected piece reaches OnPieceSelection, which then cancels.
        /// </summary>
        private void StartReplacingPiece(CommonLevelSetRes.ePrefabTypes prefabType, CommonLevelSetRes.eComboPrefabTypes comboType)
        {
            IUIGlobal uiManager = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
            uiManager.CloseDebugMenu();

            m_PrefabTypeToAdd = prefabType;
            m_ComboTypeToAdd = comboType;

            ZEventSystem.AddListener<PieceSelectionEvent>(OnPieceSelection);
        }
        private void CancelReplacingPiece()
        {
            m_PrefabTypeToAdd = CommonLevelSetRes.ePrefabTypes.Invalid;
            m_ComboTypeToAdd = CommonLevelSetRes.eComboPrefabTypes.Invalid;

            ZEventSystem.RemoveListener<PieceSelectionEvent>(OnPieceSelection);
        }

        /// <summary>
        /// Keeps the replaced piece's matching type, or p1 when it has none. Swapping a p3 piece
        /// for Row Clear places a P1_RowClear prefab, attaches the RowClear combo and changes its
        /// type to p3. The type changes only when a combo prefab was found, so plain pieces keep
        /// their prefab's own type. An empty spot or missing base prefab changes nothing.
        /// </summary>
        private void ReplacePiece(CRPair coords)
        {
            BoardSpot boardSpot = Puzzle.get.GetBoardSpot(coords); 
            if ( boardSpot.puzzlePiece != null )
            {
                PuzzlePiece.eMatchingPieceType matchType = ( boardSpot.puzzlePiece.m_MatchingPieceType != PuzzlePiece.eMatchingPieceType.none ) 
                                                        ? boardSpot.puzzlePiece.m_MatchingPieceType : PuzzlePiece.eMatchingPieceType.p1;
                IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
                GameObject newPiecePrefab = gameManager.levelSetPrefabs.getPrefab( m_PrefabTypeToAdd );
                GameObject comboPiecePrefab = gameManager.levelSetPrefabs.getComboPrefab( m_ComboTypeToAdd );
                if ( newPiecePrefab != null )
                {
                    PuzzlePiece newPiece = newPiecePrefab.GetComponent<PuzzlePiece>();
                    // ReplacePiece returns the placed instance; the combo is attached to that, not
                    // to the prefab.
                    PuzzlePiece replacementPiece = Puzzle.get.ReplacePiece( boardSpot, newPiece );
                    if ( comboPiecePrefab != null )
                    {
                        replacementPiece.AttachSpecialPiece( comboPiecePrefab );
                        replacementPiece.ChangeMatchingType( matchType );
                    }
                }
            }
        }

        private void OnEnable()
        {
            DebugMenu.AddAction("Puzzle/Add Special Piece/Row Clear", ReplacePieceWithRowClear);
            DebugMenu.AddAction("Puzzle/Add Special Piece/Column Clear", ReplacePieceWithColumnClear);
            DebugMenu.AddAction("Puzzle/Add Special Piece/Area Clear", ReplacePieceWithAreaClear);
            DebugMenu.AddAction("Puzzle/Add Special Piece/Parakeet", ReplacePieceWithParakeet);
            DebugMenu.AddAction("Puzzle/Add Special Piece/Color Bomb", ReplacePieceWittColorBomb);
            DebugMenu.AddAction("Puzzle/Add Special Piece/Color Painter Clear", ReplacePieceWithColorPainter);
            DebugMenu.AddAction("Puzzle/Add Normal Piece/Pink", ReplacePieceWithPinkPiece);
            DebugMenu.AddAction("Puzzle/Add Normal Piece/Yellow", ReplacePieceWithYellowPiece);
            DebugMenu.AddAction("Puzzle/Add Normal Piece/Green", ReplacePieceWithGreenPiece);
            DebugMenu.AddAction("Puzzle/Add Normal Piece/Blue", ReplacePieceWithBluePiece);
            DebugMenu.AddAction("Puzzle/Add Normal Piece/Orange", ReplacePieceWithOrangePiece);
            DebugMenu.AddAction("Puzzle/Add Normal Piece/Purple", ReplacePieceWithPurplePiece);
        }
        private void OnDisable()
        {
            DebugMenu.RemoveStartsWith( "Puzzle/Add Special Piece" );
        }

        private void OnPieceSelection( PieceSelectionEvent e )
        {
            // Only selected events with a piece act; any other event leaves the pending
            // replacement and its listener in place.
            if ( e.type == PieceSelectionEvent.EType.selected
                && e.PuzzlePiece != null )
            {
                Log.Info( "OnPieceSelection", "Replacing piece {0} with type {1}", e.PuzzlePiece.print, m_ComboTypeToAdd );

                Puzzle.get.selectedList.Clear();
                ReplacePiece( e.PuzzlePiece.coordinates );
                CancelReplacingPiece();
            }
        }

        /// <summary>
        /// Each special pairs a base prefab with the combo of the same kind; the int only fits the
        /// menu action signature and is ignored.
        /// </summary>
        private void ReplacePieceWithRowClear( int dummy )
        {
            StartReplacingPiece( CommonLevelSetRes.ePrefabTypes.P1_RowClear, CommonLevelSetRes.eComboPrefabTypes.RowClear );
        }
        private void ReplacePieceWithColumnClear( int dummy )
        {
            StartReplacingPiece( CommonLevelSetRes.ePrefabTypes.P1_ColumnClear, CommonLevelSetRes.eComboPrefabTypes.ColumnClear );
        }
        private void ReplacePieceWithAreaClear( int dummy )
        {
            StartReplacingPiece( CommonLevelSetRes.ePrefabTypes.P1_AreaBomb, CommonLevelSetRes.eComboPrefabTypes.Bomb );
        }
        private void ReplacePieceWithParakeet( int dummy )
        {
            // Parakeet pairs the P1_Square base with the PieceAITargeter combo.
            StartReplacingPiece( CommonLevelSetRes.ePrefabTypes.P1_Square, CommonLevelSetRes.eComboPrefabTypes.PieceAITargeter );
        }
        private void ReplacePieceWittColorBomb( int dummy )
        {
            StartReplacingPiece( CommonLevelSetRes.ePrefabTypes.ColorBomb, CommonLevelSetRes.eComboPrefabTypes.ColorBomb );
        }
        private void ReplacePieceWithColorPainter( int dummy )
        {
            StartReplacingPiece( CommonLevelSetRes.ePrefabTypes.P1_ColorChanger, CommonLevelSetRes.eComboPrefabTypes.ColorChanger );
        }
        private void ReplacePieceWithPinkPiece( int dummy )
        {
            // Plain pieces pass Invalid as combo type, so anything is attached only if
            // getComboPrefab returns a prefab for Invalid. P1 to P6 follow the menu colors in
            // order.
            StartReplacingPiece( CommonLevelSetRes.ePrefabTypes.P1, CommonLevelSetRes.eComboPrefabTypes.Invalid );
        }
        private void ReplacePieceWithYellowPiece( int dummy )
        {
            StartReplacingPiece( CommonLevelSetRes.ePrefabTypes.P2, CommonLevelSetRes.eComboPrefabTypes.Invalid );
        }
        private void ReplacePieceWithGreenPiece( int dummy )
        {
            StartReplacingPiece( CommonLevelSetRes.ePrefabTypes.P3, CommonLevelSetRes.eComboPrefabTypes.Invalid );
        }
        private void ReplacePieceWithBluePiece( int dummy )
        {
            StartReplacingPiece( CommonLevelSetRes.ePrefabTypes.P4, CommonLevelSetRes.eComboPrefabTypes.Invalid );
        }
        private void ReplacePieceWithOrangePiece( int dummy )
        {
            StartReplacingPiece( CommonLevelSetRes.ePrefabTypes.P5, CommonLevelSetRes.eComboPrefabTypes.Invalid );
        }
        private void ReplacePieceWithPurplePiece( int dummy )
        {
            StartReplacingPiece( CommonLevelSetRes.ePrefabTypes.P6, CommonLevelSetRes.eComboPrefabTypes.Invalid );
        }
    }
}
