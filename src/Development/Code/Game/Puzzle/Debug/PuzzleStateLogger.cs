/*
 * Checks the board after each completed puzzle move for an open, empty spot that has a moveable
 * piece somewhere in the CRPair.up direction from it. When it finds one, it logs one error with
 * the level index, level name, cascade count and merge flag. The constructor subscribes to
 * PuzzleMoveCompleteEvent and Shutdown unsubscribes, so Shutdown must be called to stop the
 * checks. Board and level state are read from Puzzle.get and the game manager each time the event
 * fires.
 */
using leash.core.logging;
using leash.core.subsystems;
using UnityEngine;
namespace leash.game.puzzle
{
    public class PuzzleStateLogger
    {
        private LogEmitter m_LogEmitter;
        public PuzzleStateLogger()
        {
            m_LogEmitter = new LogEmitter(LogGroups.Game, "PuzzleStateLogger");
            ZEventSystem.AddListener<PuzzleMoveCompleteEvent>(OnPuzzleMoveComplete);
        }
        public void Shutdown()
        {
            ZEventSystem.RemoveListener<PuzzleMoveCompleteEvent>(OnPuzzleMoveComplete);
        }
        /// <summary>
        /// Scans columns from 0 upward and, within each column, rows from rowCount - 1 down to 0;
        /// only spots that are on the board, not scroll-clipped, not blocked and without a piece
        /// start a search.
        /// </summary>
        private void OnPuzzleMoveComplete(PuzzleMoveCompleteEvent e)
        {
            Puzzle puzzle = Puzzle.get;
            int colCount = puzzle.cols;
            int rowCount = puzzle.rows;
            bool emptyFound = false;
            CRPair pair = CRPair.zero;
            while(pair.col < colCount)
            {
                pair.row = rowCount - 1;
                while(pair.row >= 0)
                {
                    BoardSpot boardSpot = puzzle.GetBoardSpot(pair);
                    if(!boardSpot.offBoard && !boardSpot.isScrollClipped && !boardSpot.blocked &&
                        boardSpot.puzzlePiece == null)
                    {
                        CRPair movedPair = pair;
                        // Walks one step at a time in the CRPair.up direction, skipping empty
                        // spots through continue. The walk ends at a null, clipped or blocked
                        // spot, or at one whose m_Block is -1.
                        while(!emptyFound)
                        {
                            movedPair += CRPair.up;
                            boardSpot = Puzzle.get.GetBoardSpot(movedPair);
                            if(boardSpot == null || boardSpot.isScrollClipped || boardSpot.blocked || boardSpot.m_Block == -1)
                            {
                                //Searched the column above without finding a puzzle piece.
                                break;
                            }
                            if(boardSpot.puzzlePiece == null)
                            {
                                continue;
                            }
                            // The first piece reached ends the walk. A moveable piece means the
                            // empty spot should have been filled, so the error is logged and
                            // emptyFound stops every loop, giving at most one error per event. A
                            // piece that is not moveable only ends this walk.
                            if(boardSpot.moveable)
                            {
                                m_LogEmitter.Error("OnPuzzleMoveComplete",
                                    "Found Empty BoardSpace that should be filled Level: {0} - {1}, Cascades: {2}, WasCombo: {3}", 
                                    SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.OverallLevelIndex,
                                    Puzzle.get.puzzleLevelData.PuzzleLevel.name,
                                    puzzle.m_nNumCascadeMatches, 
                                    puzzle.m_pLastTouchInfo.m_bMergeMove);
                                emptyFound = true;                            
                            }                            
                            break;
                        }
                        if(emptyFound)
                        {
                            break;
                        }
                    }
                    --pair.row;
                }
                if(emptyFound)
                {
                    break;
                }
                ++pair.col;
            }
        }
    }
}
