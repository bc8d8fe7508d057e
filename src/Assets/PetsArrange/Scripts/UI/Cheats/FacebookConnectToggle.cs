/*
 * Facebook entry for the network toggle list. It is built only for users who are of age and only
 * while no FACEBOOK kill switch is present. It reports connection from the Facebook manager's
 * login state and toggles by logging out or by starting a login from the settings menu. While
 * enabled, it listens for login-status changes and refreshes the owning button's text.
 */
using leash.core.logging;
using leash.core.subsystems;
using leash.core.facebook;
using UnityEngine;
using leash.core.killswitches;
using leash.core.config.model;
using leash.game.facebook;

public class FacebookConnectToggle : NetworkToggleButonsBuilder.NetworkToggle {
    
    //MonoBehaviour callbacks
    void OnEnable()
    {
        IFacebookManager fbManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
        // Paired with the removal in OnDisable, so a disabled toggle receives no updates.
        fbManager.LoggedInStatusChanged += OnFacebookLoginChanged;
    }

    void OnDisable()
    {
        IFacebookManager fbManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
        fbManager.LoggedInStatusChanged -= OnFacebookLoginChanged;
    }

    //Helper functions
    private void OnFacebookLoginChanged(bool isLoggedIn)
    {
        m_Button.ResetConnectText();
    }


    //NetworkToggle interface functions
    public override void Toggle()
    {
        IFacebookManager fbManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();

        if(fbManager.IsLoggedIn)
        {
            fbManager.LogOut();
            // Logout refreshes the text at once. The login path relies on the status-changed event
            // instead.
            m_Button.ResetConnectText();
        }
        else
        {
            FacebookUtil.Login(LoginLocation.SettingsMenu);
        }
    }

    public override bool IsConnected()
    {
        return SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().IsLoggedIn;
    }

    public override bool ShouldBuild()
    {
        return zCurrentUser.instance.IsOfAge && !Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent(KillSwitch.FACEBOOK);
    }
}
