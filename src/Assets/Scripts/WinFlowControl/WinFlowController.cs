using UnityEngine;
using System.Collections;

using leash.core.logging;
using leash.core.behaviour;

namespace leash.game.winflowcontrol
{
    public class WinFlowControlEvent : ZGameEvent
    {
        public WinFlowControlEvent(WinFlowControlStage controlStageType) { ControlStageType = controlStageType; }

        public WinFlowControlStage ControlStageType { get; private set; }
    }

    public class WinFlowControlEndEvent : ZGameEvent
    {
    }

    /// <summary>
    /// Controls the flow of actions when winning.  Do NOT make a gameplay or logic dependency
    /// on this class.  Only use this class for informational uses.  This class serves as a very
    /// thin wrapper to access certain information that may be used concurrently.
    /// </summary>
    public class WinFlowController : BaseBehaviour
    {
        public WinFlowController() : base(LogGroups.Game, "Win Flow Controller") { }

        public bool IsShowingPopup { get; private set; }
        public bool IsCharacterAnimationPlaying { get; private set; }

        //------------------------------------------------------------------------------
        // API
        //------------------------------------------------------------------------------

        public IEnumerator crWaitForPopUpToEnd()
        {
            while (IsShowingPopup)
                yield return null;
        }

        public IEnumerator crWaitForWinAnimationToFinish()
        {
            while (IsCharacterAnimationPlaying)
                yield return null;
        }

        //------------------------------------------------------------------------------
        // Unity
        //------------------------------------------------------------------------------

        ZEventBank m_EventBank;

        void OnEnable()
        {
            // A new bank is made on each enable, so listeners are not doubled when the object is
            // re-enabled.
            m_EventBank = new ZEventBank();
            m_EventBank.Add(ZEventBank.Listener<WinFlowControlEvent>(OnWinFlowControlEvent),
                            ZEventBank.Listener<WinFlowControlEndEvent>(OnWinFlowControlEndEvent),
                            ZEventBank.Listener<MecanimTracker.MecanimStateEvent>(OnMecanimStateChange));
        }

        void OnDisable()
        {
            m_EventBank.RemoveAll();
        }

        //------------------------------------------------------------------------------
        // Events to handle.
        //------------------------------------------------------------------------------
        void OnWinFlowControlEvent(WinFlowControlEvent e)
        {
            // Any of these three stages marks a popup as showing. Other stages leave the flag as
            // it is, and only the end event clears it.
            bool shouldStartView =
                // Kick off when the game shows its unit breakdown popup.
                (e.ControlStageType == WinFlowControlStage.ShowWinPopup) ||
                // Kick off when the bonus moves popup shows.
                (e.ControlStageType == WinFlowControlStage.ShowBonusMovesPopup) ||
                // Kick off early to get the visuals up and running faster.
                (e.ControlStageType == WinFlowControlStage.FeedBackTextShowing);

            if (shouldStartView)
            {
                IsShowingPopup = true;
            }
        }

        void OnWinFlowControlEndEvent(WinFlowControlEndEvent e)
        {
            IsShowingPopup = false;
        }

        void OnMecanimStateChange(MecanimTracker.MecanimStateEvent e)
        {
            // State events other than start and finish leave the flag unchanged.
            switch(e.m_StateEvent)
            {
            case MecanimTracker.StateEvents.AnimationStart:
                {
                    IsCharacterAnimationPlaying = true;
                    break;
                }
                case MecanimTracker.StateEvents.AnimationFinish:
                {
                    IsCharacterAnimationPlaying = false;
                    break;
                }
            }
        }
    }
}
