/*
 * Round-start event carrying the puzzle level being played and a PuzzleStateSnapshot for
 * listeners.
 */
using UnityEngine;
using leash.game.logging;

public class PuzzleRoundStartEvent : ZGameEvent
{
    public PuzzleRoundStartEvent(PuzzleLevel pl, PuzzleStateSnapshot snapshot)
    {
        puzzleLevel = pl;
        Snapshot = snapshot;
    }

    public PuzzleLevel puzzleLevel { get; private set; }
    public PuzzleStateSnapshot Snapshot { get; private set; }
}
