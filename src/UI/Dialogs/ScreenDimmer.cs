using System.Collections;
using UnityEngine;

// DESC: ScreenDimmer Slide in/Slide out events
public class ScreenDimmer : MonoBehaviour 
{
    public Animator m_Animator;
    public GameObject m_DimImage;

    private int m_nRefCount = 0;    // decreased to zero, ScreenDimmer will start moving out of scene
    private int m_nPendingRefCount = 0;     // takes into account delayed ScreenDimmer SetEnable()s

    private ZEventBank m_EventBank;

    private int m_nFadeOnTriggerHash;   // based on Animator.SetTrigger("") in SetEnabled()
    private int m_nFadeOffTriggerHash;  // based on Animator.SetTrigger("") in SetEnabled()
    private int m_nFadeOnLightTriggerHash;  // based on Animator.SetTrigger("") in SetEnabled()
    private int m_nFadeOffLightTriggerHash; // based on Animator.SetTrigger("") in SetEnabled()

    public class ScreenDimmerSetEnabled
        : ZGameEvent
    {
        public ScreenDimmerSetEnabled( bool bEnabled, float fDelay )
        {
            m_bEnabled = bEnabled;
            m_fDelay = fDelay;
        }

        public bool m_bEnabled { get; private set; }
        public float m_fDelay { get; private set; }

    }

    public class ScreenDimmerClickedEvent
        : ZGameEvent
    {
        public ScreenDimmerClickedEvent()
        {
        }
    }
	
	void Start() 
	{
        m_nFadeOnTriggerHash = Animator.StringToHash("FadeOn");
        m_nFadeOffTriggerHash = Animator.StringToHash("FadeOff");
        m_nFadeOnLightTriggerHash = Animator.StringToHash("FadeOnLight");
        m_nFadeOffLightTriggerHash = Animator.StringToHash("FadeOffLight");
        // Always starts hidden, whatever the ref count.
        DisableDimmerAndAnimator(); 
	}
    
    /// <summary>
    /// Listening only while enabled, so requests raised while disabled are missed and the count can
    /// drift.
    /// </summary>
    void OnEnable()
    {
        // add listeners
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<ScreenDimmerSetEnabled>( OnScreenDimmerSetEnabled )
            );
    }

    void OnDisable()
    {
        if (m_EventBank == null)
            return;

        // remove listeners
        m_EventBank.RemoveAll();
    }

    //------------------------------------------------------------------------------------------
    // ZEvent Listener
    //------------------------------------------------------------------------------------------
    private void OnScreenDimmerSetEnabled(ScreenDimmer.ScreenDimmerSetEnabled e)
    {
        // Delays up to 0.00001 seconds apply immediately.
        if (e.m_fDelay > 0.00001f)
            StartCoroutine(crDelaySetEnabled(e.m_bEnabled, e.m_fDelay));
        else
            SetEnabled(e.m_bEnabled);
    }

    IEnumerator crDelaySetEnabled(bool bEnabled, float fDelay)
    {
        // Pending delayed requests count toward the assert. Example: an enable delayed 0.5s, then
        // an immediate disable, gives ref count -1 and pending +1, sum 0, so no assert.
        m_nPendingRefCount += bEnabled ? 1 : -1;        // to take into account pending (delayed) set enableds

        yield return new WaitForSeconds(fDelay  );

        m_nPendingRefCount -= bEnabled ? 1 : -1;
        SetEnabled(bEnabled);
    }
    
    private void SetEnabled(bool bEnabled)
    {
        m_nRefCount += bEnabled ? 1 : -1;   // ref count

        leash.core.logging.StaticLogEmitter.Assert((m_nRefCount + m_nPendingRefCount) >= 0, 
            leash.core.logging.LogGroups.UI, "ScreenDimmer", "SetEnabled", "ScreenDimmer ref count mismatch.");

        // A count of zero or below always fades out, even a negative one.
        if (m_nRefCount > 0)
        {

            // Dimmer and animator are switched on before the fade trigger is set.
            SetEnabledDimmerAndAnimator(true);      // activate anumator & dimmer

            // Light variants are used while a puzzle objective exists. The other three triggers
            // are reset so a trigger left over from an earlier request can't fire after this one.
            if (Puzzle.@get.m_UI.m_Objective == null)
            {
                m_Animator.ResetTrigger(m_nFadeOffTriggerHash);
                m_Animator.ResetTrigger(m_nFadeOffLightTriggerHash);
                m_Animator.ResetTrigger(m_nFadeOnLightTriggerHash);
                m_Animator.SetTrigger(m_nFadeOnTriggerHash);    // set animator trigger "FadeOn" which should be recognized in the animator
            }
            else
            {
                m_Animator.ResetTrigger(m_nFadeOffTriggerHash);
                m_Animator.ResetTrigger(m_nFadeOffLightTriggerHash);
                m_Animator.ResetTrigger(m_nFadeOnTriggerHash);
                m_Animator.SetTrigger(m_nFadeOnLightTriggerHash);    // set animator trigger "FadeOnLight" which should be recognized in the animator
            }
        }
        else
        {
            // Fading out doesn't disable anything here; the animator does it when the fade ends.
            if (Puzzle.@get.m_UI.m_Objective == null)
            {
                m_Animator.ResetTrigger(m_nFadeOnTriggerHash);
                m_Animator.ResetTrigger(m_nFadeOffLightTriggerHash);
                m_Animator.ResetTrigger(m_nFadeOnLightTriggerHash);
                m_Animator.SetTrigger(m_nFadeOffTriggerHash);    // set animator trigger "FadeOff" which should be recognized in the animator
            }
            else
            {
                m_Animator.ResetTrigger(m_nFadeOffTriggerHash);
                m_Animator.ResetTrigger(m_nFadeOnLightTriggerHash);
                m_Animator.ResetTrigger(m_nFadeOnTriggerHash);
                m_Animator.SetTrigger(m_nFadeOffLightTriggerHash);    // set animator trigger "FadeOffLight" which should be recognized in the animator
            }
            // NOTE: Animator will deactivate animator & dimmer when fades are done.
            //       This (and removing Animator Component from ScreenDimmer) was done
            //       to reducesample overhead.
        }
    }

    public void DisableDimmerAndAnimator()
    {
        SetEnabledDimmerAndAnimator(false);
    }

    private void SetEnabledDimmerAndAnimator(bool bState)
    {
        m_Animator.enabled = bState;
        m_DimImage.SetActive(bState);
     }

    /// <summary>
    /// Listeners of ScreenDimmerClickedEvent decide what a click does.
    /// </summary>
    public void OnDimmerClicked()
    {
        ZEventSystem.Raise( new ScreenDimmerClickedEvent() );
    }

}
