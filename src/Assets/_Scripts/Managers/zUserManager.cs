/*
 * Acts as the user-manager subsystem. It declares three subsystems it depends on and creates the
 * single current user when it is initialized. Shutdown tears down the debug menu, event, processor
 * and user systems, and every frame it pumps CParseWrapper.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using leash.core.subsystems;
using leash.game.usermanager;

using leash.core.facebook;
using leash.game.powerups;

using Plugins.DebugMenu;

using WelmeRa;


public class zUserManager : MonoBehaviour, ISubsystem, IUserManager
{
    public System.Type[] GetDependencies()
    {
        return new System.Type[]{
            typeof(IPowerupDefinitionManager),
            typeof(WelmeRa.IPlayerPrefs),
            typeof(IFacebookManager)
        };
    }

    public IEnumerator Initialize(SubsystemContainer container)
    {
        // currentUser stays null until this runs and becomes null again after Shutdown.
        m_CurrentUser = new zCurrentUser (kCurrentUserId);
        yield return InitializeResult.Success;
    }

    public void Shutdown()
    {
        DebugMenu.Shutdown ();
        ZEventSystem.Shutdown ();
        ZProcessor.Shutdown ();
        zCurrentUser.Shutdown ();
        m_CurrentUser = null;
    }

    const string kCurrentUserId = "zCurrentUser";
    zCurrentUser m_CurrentUser;


    /// <summary>
    /// The interface property and the public property return the same instance.
    /// </summary>
    ICurrentUser IUserManager.currentUser
    {
        get { return m_CurrentUser; }
    }

    public zCurrentUser currentUser
    {
        get { return m_CurrentUser; }
    }


    void Update()
    {
        CParseWrapper.Update();
    }
}
