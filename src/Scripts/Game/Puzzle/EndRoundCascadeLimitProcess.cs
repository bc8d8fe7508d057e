using System.Collections;
using UnityEngine;

namespace leash.game.puzzle
{
    /// <summary>
    /// Coroutine that changes fill difficulty at timed points during the end-round cascade.
    /// Shutdown stops further steps and restores the starting difficulty.
    /// </summary>
    public class EndRoundCascadeLimitProcess
    {
        private bool m_IsShutdown;
        private bool m_IsExtraPieceAdded;
        private float m_OriginalDifficulty;

        public bool IsExtraPieceAdded { get { return m_IsExtraPieceAdded; } }

        //terrible, terrible, terrible, hard-coded, terrible levers
        private const float kEndRoundCascadeFillDifficultyStage1 = 0.75f;
        private const float kEndRoundCascadeFillDifficultyStage2 = 1f;
        /// <summary>
        /// Both flags are readonly and true, so stages 2 and 3 always run.
        /// </summary>
        private static readonly bool s_UseEndRoundCascadeFillDifficultyStage2 = true;
        private static readonly bool s_UseEndRoundCascadeFillDifficultyStage3 = true;

        private const float kFillDifficultyDelayStage1 = 5f;
        private const float kFillDifficultyDelayStage2 = 1f;
        private const float kFillDifficultyDelayStage3 = 2f;

        /*
         * This process controls dynamic difficulty and extra pieces being added to fills during end round cascade.
         * There are 3 timed stages:
         * Stage 1: Lower dynamic difficulty
         * Stage 2: Restore dynamic difficulty
         * Stage 3: Add extra pieces
         * 
         * Specific timing has not been included, since this process may be overwritten by SetTargetPuzzleDifficulty.
         * Therefore the specified delay times are just sugestions and the process should end in place once a call into SetTargetPuzzleDifficulty
         * is made.
         */
        #region public methods

        public IEnumerator Process( bool addExtraPiece )
        {
            // Captured before the first wait, so Shutdown restores the difficulty in effect when
            // the process started.
            m_OriginalDifficulty = DynamicDifficultyManager.get.GetTargetPuzzleDifficulty();

            // Timeline from the start: 0.75 at 5 s, 1.0 at 6 s, and the extra piece (if requested)
            // at 8 s.
            yield return new WaitForSeconds(kFillDifficultyDelayStage1);
            // Checked after every wait so a stopped process does not overwrite the difficulty
            // Shutdown restored.
            if (m_IsShutdown)
                yield break;
            DynamicDifficultyManager.get.SetTargetPuzzleDifficulty(kEndRoundCascadeFillDifficultyStage1);
            if (s_UseEndRoundCascadeFillDifficultyStage2)
            {
                yield return new WaitForSeconds(kFillDifficultyDelayStage2);
                if (m_IsShutdown)
                    yield break;
                DynamicDifficultyManager.get.SetTargetPuzzleDifficulty(kEndRoundCascadeFillDifficultyStage2);
                if (s_UseEndRoundCascadeFillDifficultyStage3)
                {
                    if (addExtraPiece)
                    {
                        yield return new WaitForSeconds(kFillDifficultyDelayStage3);
                        if (m_IsShutdown)
                            yield break;
                        // The puzzle or its level data may be gone by the time the wait ends.
                        if (Puzzle.get != null && Puzzle.get.puzzleLevelData != null)
                        {
                            Puzzle.get.puzzleLevelData.AddExtraPieceToFills();
                            // Set only when the extra piece was actually added.
                            m_IsExtraPieceAdded = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// If this is called before Process has started, the restored value is the field's default
        /// of 0.
        /// </summary>
        public void Shutdown()
        {
            m_IsShutdown = true;
            DynamicDifficultyManager.get.SetTargetPuzzleDifficulty(m_OriginalDifficulty);
        }

        #endregion
    }
}
