/*
 * Activates configured objects once, in Awake, based on how many moves were left when the puzzle
 * goal was reached. When there is no puzzle, level data or progress event, or the level is timed,
 * every object stays as authored.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovesLeftEnabler : MonoBehaviour {
    [System.Serializable]
    public class MoveUnlockObject {
        public GameObject disabledObject = null;
        public int moveUnlockCount = 0;
    }
    public List<MoveUnlockObject> m_UnlockObjects;

    void Awake() {
        Puzzle puzzle = Puzzle.get;
        if (puzzle == null)
            return;

        PuzzleLevelData levelData = puzzle.puzzleLevelData;
        if (levelData == null || levelData.isTimed)
            return;

        PuzzleProgressEvent progEvent = puzzle.progressEvent;
        if (progEvent == null)
            return;

        int movesRemaining = progEvent.movesTimeLeftAtGoalAchieved;

        foreach (MoveUnlockObject unlockObject in m_UnlockObjects) {
            // Strictly greater: an entry with count 3 needs at least 4 moves left. Objects are
            // only switched on, never off.
            if (movesRemaining > unlockObject.moveUnlockCount) {
                unlockObject.disabledObject.SetActive(true);
            }
        }
    }
}
