/*
 * A banner that shows a message and runs an optional callback when it is killed. While enabled, a
 * KillBannerNotification event makes it kill itself.
 */
using UnityEngine;
using leash.core.localization.ui;

public class KillBannerNotification : ZGameEvent { }

public class UIBannerNotification : Kill
{
    //for callbacks
    public delegate void BannerNotificationCallback();
    private BannerNotificationCallback m_Callback;

    //UI Components
    public TMPro_LocalizedLabel m_Msg;

    //For KillSelf()
    private ZEventBank m_EventBank;

    void OnEnable()
    {
        // The bank is rebuilt on every enable and emptied on disable, so the listener is only
        // active while the banner is enabled.
        m_EventBank = new ZEventBank( ZEventBank.Listener<KillBannerNotification>( OnKillBannerNotification ) );
    }

    void OnDisable()
    {
        m_EventBank.RemoveAll();
    }

    private void OnKillBannerNotification( KillBannerNotification e )
    {
        KillSelf();
    }

    public void setup( string sMsg, BannerNotificationCallback callback )
    {
        m_Callback = callback;

		UIGlobal.setLabelTextSafe( m_Msg, sMsg );        
    }

    protected override void onKill()
    {
        if ( m_Callback != null )
        {
            m_Callback();
        }
        // Clearing the callback after calling it means it runs at most once for each setup.
        m_Callback = null;
    }
}
