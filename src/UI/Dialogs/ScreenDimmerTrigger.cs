/*
 * Holds one reference on the shared ScreenDimmer while enabled by raising one enable event and
 * later one disable event, each with its own delay. The m_bEnabled guard stops repeated calls from
 * raising duplicate events that would unbalance the dimmer's count.
 */
using UnityEngine;

public class ScreenDimmerTrigger : MonoBehaviour 
{
    public float m_EnableDelay = 0.0f;
    public float m_DisableDelay = 0.0f;

    private bool m_bEnabled = false;

	void OnEnable () 
	{
        Enable();
    }

    void OnDisable()
    {
        Disable();
    }

    public void Enable()
    {
        if( !m_bEnabled)
        {
            m_bEnabled = true;
            ZEventSystem.Raise( new ScreenDimmer.ScreenDimmerSetEnabled( true, m_EnableDelay ));
        }
    }

    public void Disable()
    {
        if (m_bEnabled)
        {
            m_bEnabled = false;
            ZEventSystem.Raise( new ScreenDimmer.ScreenDimmerSetEnabled( false, m_DisableDelay ));
        }
    }

    public void SetEnableDelay(float fDelay)
    {
        m_EnableDelay = fDelay;
    }

    public void SetDisableDelay(float fDelay)
    {
        m_DisableDelay = fDelay;
    }

}
