/*
 * Shows or hides login buttons and configured objects to match the player's sign-in state across
 * Facebook and Google Play, network connection and age. OnEnable subscribes to Facebook login
 * changes and to the platform-login and connection events, and OnDisable removes the same
 * subscriptions. Start also runs UpdateActive once, so the layout is right before any event
 * arrives. Each run picks one LoggedInState, applies it to every listed object and then calls
 * m_Callback. CloseParentDialog is a separate handler that closes an enclosing pre/post-game or
 * fail dialog.
 */
using com.ea.leash.events;
using System;
using System.Collections.Generic;
using UnityEngine;
using leash.core;
using leash.core.subsystems;
using leash.core.killswitches;
using leash.core.facebook;
using leash.game.ui;
using leash.core.config.model;

/// <summary>
/// The UI element to manage the objects based on the logged in state.
/// </summary>
public class UILoggedInObjects : MonoBehaviour
{
    /// <summary>
    /// A required config flag. The object stays visible only when the bool under m_Key, defaulting
    /// to false, equals m_IsSet.
    /// </summary>
    [Serializable]
    public class ConfigSet
    {
        public string m_Key;
        public bool m_IsSet;
    }

    /// <summary>
    /// One object plus its rules. It is shown when the current state is in m_OnStates and every
    /// ConfigSet matches. When throttleOnKillswitch is true, it also requires the Facebook kill
    /// switch to be absent.
    /// </summary>
    [Serializable]
    public class LoggedInStateDependentObject
    {
        public GameObject m_GameObject;
        public List<LoggedInState> m_OnStates;
        public List<ConfigSet> m_ConfigStates;
        public bool throttleOnKillswitch;
    }

    /// <summary>
    /// Determines which state to show the game object on.
    /// </summary>
    public enum LoggedInState
    {
        LoggedOut,
        LoggedInConnected,
        LoggedInNotConnected,
        NotOfAge
    }

    public delegate void UpdateCallback();

    public GameObject m_FacebookButton;

    public GameObject m_GooglePlayButton;

    public List<LoggedInStateDependentObject> m_StateDependentObjects;

    /// <summary>
    /// Callback when the button is updated.
    /// </summary>
    public UpdateCallback m_Callback;

    /// <summary>
    /// Holds the event listeners added in OnEnable so RemoveAll in OnDisable can drop them all
    /// together.
    /// </summary>
    protected readonly ZEventBank m_EventBank = new ZEventBank();

    /// <summary>
    /// Close the parent dialog (prepostgame/postgamefail/etc) if you are not during ftue.
    /// </summary>
    public void CloseParentDialog()
    {
        // Ignore fast finger clicks.
        if (Input.touchCount > 1)
        {
            return;
        }

        // While a puzzle instance exists, nothing is closed.
        if (Puzzle.get != null)
        {
            return;
        }

        IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();

        var parentPrePost = GetComponentInParent<UIPrePostGame>();
        // The pre/post-game dialog is kept open during the first-time user experience. The fail
        // dialog below is closed whether or not that experience is running.
        if (parentPrePost != null && uiGlobal != null && !uiGlobal.isInFTUE())
            parentPrePost.CloseDialog();

        var parentPostGameFail = GetComponentInParent<UIPostGameFail>();
        if (parentPostGameFail != null)
            parentPostGameFail.CloseDialog();
    }

    protected virtual void OnEnable()
    {
        IFacebookManager facebookManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
        facebookManager.LoggedInStatusChanged += new LoggedInChangedCallback(this.OnFacebookLoggedInStatusChanged);
        this.m_EventBank.Add(new ZEventBank.ListenerSet[]
        {
            ZEventBank.Listener<AndroidPlatformLoginEvent>(new ZEventSystem.EventDelegate<AndroidPlatformLoginEvent>(this.UpdateActive)),
            ZEventBank.Listener<ConnectionStatusEvent>(new ZEventSystem.EventDelegate<ConnectionStatusEvent>(this.UpdateActive))
        });
    }

    protected void OnDisable()
    {
        this.m_EventBank.RemoveAll();
        IFacebookManager facebookManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
        // Removing a fresh delegate still works, because delegates built from the same target and
        // method compare equal.
        facebookManager.LoggedInStatusChanged -= new LoggedInChangedCallback(this.OnFacebookLoggedInStatusChanged);
    }

    private void Start()
    {
        this.UpdateActive(null);
    }

    private void OnFacebookLoggedInStatusChanged(bool isLoggedIn)
    {
        this.UpdateActive(null);
    }

    /// <summary>
    /// Updates which objects are shown for the current logged in state.
    /// </summary>
    protected void UpdateActive(ZGameEvent e = null)
    {
        bool isConnected = zCurrentUser.instance.isConnected;
        // The age-based default applies only when the platforms are not all logged in. A logged-in
        // player who is not of age still gets LoggedInConnected or LoggedInNotConnected.
        LoggedInState state = !zCurrentUser.instance.IsOfAge ? LoggedInState.NotOfAge : LoggedInState.LoggedOut;

        UIGlobal.setActiveSafe(this.m_FacebookButton, !SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().IsLoggedIn && !Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent(KillSwitch.FACEBOOK));
        UIGlobal.setActiveSafe(this.m_GooglePlayButton, !GameMetaPlatform.instance.IsAuthenticated());

        // For example, with both buttons assigned, Facebook logged in, Google Play authenticated
        // and no connection, the state becomes LoggedInNotConnected.
        if (ArePlatformsLoggedIn())
        {
            state = isConnected ? LoggedInState.LoggedInConnected : LoggedInState.LoggedInNotConnected;
        }

        foreach (var obj in m_StateDependentObjects)
        {
            Boolean active = obj.m_OnStates.Contains(state);

            // If active and there's a config requirement for this object, check config.
            if (active == true)
            {
                foreach (var c in obj.m_ConfigStates)
                {
                    // An unset key reads as false. An entry with m_IsSet true therefore hides the
                    // object until the key is set to true.
                    if (Config.getValue<bool>(c.m_Key, false) != c.m_IsSet)
                    {
                        active = false;
                        break;
                    }
                }
            }

            UIGlobal.setActiveSafe(obj.m_GameObject, active && (obj.throttleOnKillswitch == false || !Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent(KillSwitch.FACEBOOK)));
        }

        if (m_Callback != null)
            m_Callback();
    }

    /// <summary>
    /// Checks if we are logged into all the platforms this is communicating with.
    /// </summary>
    private bool ArePlatformsLoggedIn()
    {
        // Only platforms whose button is assigned are checked. With neither button assigned, the
        // result is true and the state depends only on the connection.
        bool result = true;

        if (m_GooglePlayButton != null)
        {
            result &= GameMetaPlatform.instance.IsAuthenticated();
        }

        if (m_FacebookButton != null)
        {
            result &= SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().IsLoggedIn;
        }

        return result;
    }
}
