/*
 * Round-over event carrying the puzzle and a PuzzleStateSnapshot for listeners.
 */
using UnityEngine;
using leash.game.logging;

public class PuzzleRoundOverEvent : ZGameEvent
{
    public PuzzleRoundOverEvent(Puzzle p, PuzzleStateSnapshot snapshot)
    {
        puzzle = p;
        Snapshot = snapshot;
    }

    public Puzzle puzzle { get; private set; }
    public PuzzleStateSnapshot Snapshot { get; private set; }
}
