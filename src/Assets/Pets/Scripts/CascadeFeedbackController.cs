/*
 * Grades each completed puzzle move by how many normal pieces and match blocks it destroyed, and
 * raises in-game feedback for it. Destroy events add to two counters. On PuzzleMoveCompleteEvent
 * the counts are compared with three threshold pairs, and a Low, Med or High feedback event is
 * raised together with a FeedBackTextShowing win-flow event. The counters are then reset and
 * objective progress is checked. Once the round reaches RoundOverRemainingMoves the move listener
 * is removed, and win-flow popups trigger the Win and Bonus_Moves feedback instead.
 */
using leash.core.behaviour;
using leash.game.cascadefeedback;
using leash.game.ui;
using leash.game.winflowcontrol;
using leash.core.subsystems;

namespace leash.game.cascadefeedback
{
    /// <summary>
    /// OnEnable writes each of the four CascadeFeedback fields' tier into that object, so events
    /// built from it report that tier.
    /// </summary>
    public class CascadeFeedbackController : BaseBehaviour
    {
        public enum FeedbackType
        {
            /// <summary>
            /// None (-1) marks a move below every threshold and is also the tier reported by events
            /// built without feedback data.
            /// </summary>
            None = -1,
            Low,
            Med,
            High,
            Bonus_Moves,
            Win,

            Count
        }
        
        public CascadeFeedback m_LowCascadeFeedback;
        public CascadeFeedback m_MedCascadeFeedback;
        public CascadeFeedback m_HighCascadeFeedback;
        public CascadeFeedback m_BonusFeedback;

        private ZEventBank m_EventBank;

        /// <summary>
        /// These add up from destroy events until the next PuzzleMoveCompleteEvent, when
        /// ResetForNextMove sets them back to zero.
        /// </summary>
        private int m_MatchesThisRound;
        private int m_PiecesDestroyedThisRound;

        /// <summary>
        /// Thresholds come in pairs: a tier is reached when either its tile count or its match
        /// count is met.
        /// </summary>
        public int m_LowTilesCleared = 12;
        public int m_LowMatches = 4;

        public int m_MedTilesCleared = 18;
        public int m_MedMatches = 6;

        public int m_HighTilesCleared = 24;
        public int m_HighMatches = 8;

        public CascadeFeedbackController()
            : base(leash.core.logging.LogGroups.Game, "Cascade Feedback") { }

        private void OnEnable()
        {
            // A new bank on each enable also adds back the move-complete listener that
            // RoundOverRemainingMoves removes.
            m_EventBank = new ZEventBank();
            m_EventBank.Add(
                ZEventBank.Listener<PuzzlePresentationEvent>(OnPuzzlePresentationEvent),
                ZEventBank.Listener<WinFlowControlEvent>(OnWinFlowControlEvent),
                ZEventBank.Listener<PuzzlePieceDestroyed>(OnPuzzlePieceDestroyedEvent),
                ZEventBank.Listener<DestroyBlockEvent>(OnMatchBlockDestroyed),
                ZEventBank.Listener<PuzzleMoveCompleteEvent>(OnPuzzleMoveComplete)
                );

            DebugMenu.AddAction("Puzzle/Cascade Feedback/Play Low", OnPlayLowFeedback);
            DebugMenu.AddAction("Puzzle/Cascade Feedback/Play Medium", OnPlayMedFeedback);
            DebugMenu.AddAction("Puzzle/Cascade Feedback/Play High", OnPlayHighFeedback);

            m_LowCascadeFeedback.FeedbackType = FeedbackType.Low;
            m_MedCascadeFeedback.FeedbackType = FeedbackType.Med;
            m_HighCascadeFeedback.FeedbackType = FeedbackType.High;
            m_BonusFeedback.FeedbackType = FeedbackType.Bonus_Moves;
        }

        private void OnDisable()
        {
            if (m_EventBank != null)
            {
                m_EventBank.RemoveAll();
            }
        }

        public void OnPuzzlePresentationEvent(PuzzlePresentationEvent e)
        {
            switch (e.type)
            {
            case PuzzlePresentationEvent.types.RoundOverRemainingMoves:
                // From here on, moves are not graded, counters are not reset and objective
                // progress is not checked, until the component is enabled again.
                m_EventBank.Remove(ZEventBank.Listener<PuzzleMoveCompleteEvent>(OnPuzzleMoveComplete));
                break;
            }
        }

        public void OnWinFlowControlEvent(WinFlowControlEvent e)
        {
            switch (e.ControlStageType)
            {
            case WinFlowControlStage.ShowWinPopup:
                PlayCascadeFeedback(FeedbackType.Win);
                break;
            case WinFlowControlStage.ShowBonusMovesPopup:
                PlayCascadeFeedback(FeedbackType.Bonus_Moves);
                break;
            }
        }

        private FeedbackType GetFeedbackTypeToPlay()
        {
            // Tested from High down, so the highest tier met wins. For example, 20 pieces and 3
            // matches miss High (24, 8) but reach Med because 20 >= 18.
            if (m_PiecesDestroyedThisRound >= m_HighTilesCleared || m_MatchesThisRound >= m_HighMatches)
            {
                return FeedbackType.High;
            }
            else if (m_PiecesDestroyedThisRound >= m_MedTilesCleared || m_MatchesThisRound >= m_MedMatches)
            {
                return FeedbackType.Med;
            }
            else if (m_PiecesDestroyedThisRound >= m_LowTilesCleared || m_MatchesThisRound >= m_LowMatches)
            {
                return FeedbackType.Low;
            }
            return FeedbackType.None;
        }

        private void PlayCascadeFeedback(FeedbackType feedbackType)
        {
            switch (feedbackType)
            {
            case FeedbackType.Low:
                // Tier feedback is suppressed once objectives are complete; Bonus_Moves and Win
                // are raised regardless.
                if (!ObjectiveManager.get.IsComplete)
                {
                    ZEventSystem.Raise(new InGameFeedbackEvent(m_LowCascadeFeedback, InGameFeedbackEvent.FeedbackType.NiceMove));
                }
                break;
            case FeedbackType.Med:
                if (!ObjectiveManager.get.IsComplete)
                {
                    ZEventSystem.Raise(new InGameFeedbackEvent(m_MedCascadeFeedback, InGameFeedbackEvent.FeedbackType.NiceMove));
                }
                break;
            case FeedbackType.High:
                if (!ObjectiveManager.get.IsComplete)
                {
                    ZEventSystem.Raise(new InGameFeedbackEvent(m_HighCascadeFeedback, InGameFeedbackEvent.FeedbackType.NiceMove));
                }
                break;
            case FeedbackType.Bonus_Moves:
                ZEventSystem.Raise(new InGameFeedbackEvent(m_BonusFeedback, InGameFeedbackEvent.FeedbackType.BonusMoves));
                break;
            case FeedbackType.Win:
                // Win has no CascadeFeedback data, so the event carries only its display type.
                ZEventSystem.Raise(new InGameFeedbackEvent(InGameFeedbackEvent.FeedbackType.LevelWin));
                break;
            }
        }

        private void ResetForNextMove()
        {
            m_MatchesThisRound = 0;
            m_PiecesDestroyedThisRound = 0;

            // Also resets the match sound's chosen index through the audio subsystem.
            SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().ResetMatchIndex();
        }

        private void OnPuzzlePieceDestroyedEvent(PuzzlePieceDestroyed e)
        {
            // Only normal pieces count toward the tile thresholds.
            if (e.type == PuzzlePieceDestroyed.types.normal)
            {
                ++m_PiecesDestroyedThisRound;
            }
        }

        private void OnMatchBlockDestroyed(DestroyBlockEvent e)
        {
            ++m_MatchesThisRound;
        }

        private void OnPuzzleMoveComplete(PuzzleMoveCompleteEvent e)
        {
            FeedbackType feedbackType = GetFeedbackTypeToPlay();

            // The win-flow event follows any reached tier, even when the objective check in
            // PlayCascadeFeedback suppressed the tier event.
            if (feedbackType != FeedbackType.None)
            {
                PlayCascadeFeedback(feedbackType);
                ZEventSystem.Raise(new WinFlowControlEvent(WinFlowControlStage.FeedBackTextShowing));
            }

            // Counters reset after every completed move, whether or not feedback played, and
            // before objective progress is checked.
            ResetForNextMove();

            ObjectiveManager.get.CheckProgressPostCascade();
        }

        /// <summary>
        /// The int parameter matches the debug menu action signature and is unused.
        /// </summary>
        private void OnPlayLowFeedback(int dummy)
        {
            PlayCascadeFeedback(FeedbackType.Low);
        }

        private void OnPlayMedFeedback(int dummy)
        {
            PlayCascadeFeedback(FeedbackType.Med);
        }

        private void OnPlayHighFeedback(int dummy)
        {
            PlayCascadeFeedback(FeedbackType.High);
        }
    }
}
