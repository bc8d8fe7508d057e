/*
 * Extends the tracker for single states. On enter it sets the tracked parameter, stores the state
 * info and raises the enter event, then schedules timed events at fractions of the state's length
 * and, optionally, an automatic animator trigger after a delay. On exit it clears the parameter,
 * cancels the pending trigger and raises the exit event. Coroutines run on ZProcessor.Instance
 * because a StateMachineBehaviour cannot start them itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This will set a bool and can fire an event when the given state is entered and exited.
/// </summary>
public class MecanimStateTracker : MecanimTracker
{
    [System.Serializable]
    public struct TimedEventTrigger
    {
        public StateEvents stateEvent;
        public string stateParam;
        public float normalizedTime;
    }

    [System.Serializable]
    public class TimedAutoStateTrigger
    {
        public string m_TriggerToSet;
        public float m_DelayToSetTrigger;

        public float m_DelayMinRange;
        public float m_DelayMaxRange;

        public bool m_UseRandomRange;

        bool m_IsActive;
        int m_ActivationId;

        public bool IsEnabled
        {
            get
            {
                // Enabled when a trigger name is set and either the fixed delay is positive or the
                // random range is valid, e.g. min 0.5 and max 2.
                bool isRandomRangeEnabled = m_UseRandomRange && m_DelayMinRange > 0f && m_DelayMaxRange > 0f && m_DelayMaxRange > m_DelayMinRange;
                return (m_DelayToSetTrigger > 0f || isRandomRangeEnabled) && string.IsNullOrEmpty(m_TriggerToSet) == false;
            }
        }

        public IEnumerator Start(Animator animator)
        {
            m_IsActive = true;
            // Each start bumps the activation id. An earlier wait that ends after a newer start or
            // after Deactivate sees a mismatched id or an inactive flag and sets nothing.
            int activationId = ++m_ActivationId;

            if (m_UseRandomRange)
            {
                m_DelayToSetTrigger = Random.Range(m_DelayMinRange, m_DelayMaxRange);
            }

            yield return new WaitForSeconds(m_DelayToSetTrigger);

            if (m_IsActive && activationId == m_ActivationId && animator != null)
            {
                animator.SetTrigger(m_TriggerToSet);
            }
        }

        public void Deactivate()
        {
            m_IsActive = false;
        }
    }

    public TimedAutoStateTrigger m_AutoTranitionToStateTrigger;

    public List<TimedEventTrigger> m_TimedEventTriggers = new List<TimedEventTrigger>();

    private AnimatorStateInfo m_EnteredStateInfo;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        SetState(animator, stateInfo.fullPathHash, true);

        // Stored before TriggerEnterState because that method reads the state's length from here;
        // base.OnStateEnter above sets m_Animator, which it also needs.
        m_EnteredStateInfo = stateInfo;
        TriggerEnterState();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);

        SetState(animator, stateInfo.fullPathHash, false);
        m_AutoTranitionToStateTrigger.Deactivate();

        TriggerExitState();
    }

    protected override void TriggerEnterState()
    {
        base.TriggerEnterState();

        if (m_TimedEventTriggers.Count > 0 && m_Animator != null)
        {
            float animationLength = m_EnteredStateInfo.length;
            for (int i = 0; i < m_TimedEventTriggers.Count; i++)
            {
                TimedEventTrigger trigger = m_TimedEventTriggers[i];
                // A normalized time of 0 raises the event at once. Otherwise the delay is length
                // times that value, e.g. a 2 s state with 0.5 fires after 1 s.
                if (trigger.normalizedTime == 0f)
                {
                    ZEventSystem.Raise(new MecanimStateEvent(trigger.stateEvent, m_Animator, trigger.stateParam));
                }
                else
                {
                    ZProcessor.Instance.StartCoroutine(TimedEvent(trigger, animationLength * trigger.normalizedTime));
                }
            }
        }

        if (m_Animator != null && m_AutoTranitionToStateTrigger.IsEnabled)
        {
            ZProcessor.Instance.StartCoroutine(m_AutoTranitionToStateTrigger.Start(m_Animator));
        }
    }

    private IEnumerator TimedEvent(TimedEventTrigger trigger, float time)
    {
        yield return new WaitForSeconds(time);
        ZEventSystem.Raise(new MecanimStateEvent(trigger.stateEvent, m_Animator, trigger.stateParam));
    }
}
