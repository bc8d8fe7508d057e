/*
 * Animation callbacks raise ice-push start and stop events. A flag records an open push, so
 * disabling the object mid-push still raises the stop event.
 */
using UnityEngine;

public class IcePushStartEvent : ZGameEvent
{
}

public class IcePushStopEvent : ZGameEvent
{
}

public class LegacyAnimSounds : MonoBehaviour
{
    bool m_bIcePushInProgress = false;

    public void OnIcePushStart()
    {
        ZEventSystem.Raise( new IcePushStartEvent() );
        m_bIcePushInProgress = true;
    }

    public void OnIcePushStop()
    {
        ZEventSystem.Raise( new IcePushStopEvent() );
        m_bIcePushInProgress = false;
    }

    void OnDisable()
    {
        if ( m_bIcePushInProgress )
        {
            OnIcePushStop();
        }
    }
}
