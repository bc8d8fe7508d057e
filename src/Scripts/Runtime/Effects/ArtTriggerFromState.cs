/*
 * State machine behaviour that forwards StringName and EventType to every
 * ArtTriggerFromMecanimBase on the animator's GameObject. It does this either when its animator
 * state is entered or once the state passes a normalized time.
 */
using UnityEngine;

namespace leash.game.effects
{
    public class ArtTriggerFromState : StateMachineBehaviour 
    {
        #region Variables
        public ArtEventType EventType;
        public string StringName;

        public TimeTrigger Timer;
        
        [Range(0,1)]
        public float TriggerTime;

        /// <summary>
        /// Reset on each state entry, so the normalized-time trigger fires once per entry.
        /// </summary>
        private bool m_IsTriggered = false;
        #endregion

        #region Unity
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int nLayerIndex)
        {
            m_IsTriggered = false;

            if (Timer == TimeTrigger.Enter)
            {
                SendTriggers(animator);
            }
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The comparison is strict: with TriggerTime 0.5 it fires on the first update after
            // half the clip has played.
            if (TriggerTime < stateInfo.normalizedTime && m_IsTriggered == false && Timer == TimeTrigger.NormalizedTime)
            {
                SendTriggers(animator);
                m_IsTriggered = true;
            }
        }
        #endregion

        #region Private
        private void SendTriggers(Animator animator)
        {
            foreach (var trigger in animator.gameObject.GetComponents<ArtTriggerFromMecanimBase>())
            {
                trigger.ActivateTrigger
                    (
                        StringName, EventType);
            }
        }
        #endregion
	}
}
