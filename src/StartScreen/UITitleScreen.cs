/*
 * Title screen component that, when the age-set event arrives, refreshes which objects are active
 * and then plays the splash and button intro animations on successive frames. It also starts a
 * Facebook login from the start screen.
 */
using UnityEngine;
using leash.core.logging;
using System.Collections;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.core.MVB;
using leash.game.localization;
using leash.game.facebook;
using leash.game.facebook.messageTypes;
using leash.core.MVB.events;
using leash.game;
using Assets.Pets.Scripts;
using leash.core.config;

public class UITitleScreen : UILoggedInObjects {
    public Animator m_ButtonsAnimator;
    public Animator m_SplashAnimator;


    public void OnAgeSet(COPPAAgeSetEvent e)
    {
        UpdateActive();

        StartCoroutine(Coro());
    }

    private IEnumerator Coro()
    {
        // Waits one frame after UpdateActive, then Update(0) applies the splash trigger at once.
        yield return null;

        if (m_SplashAnimator != null) {
            m_SplashAnimator.SetTrigger("animateIn");
            m_SplashAnimator.Update(0.0f);
        }

        // The buttons animate one frame after the splash.
        yield return null;

        if (m_ButtonsAnimator != null) {
            m_ButtonsAnimator.SetTrigger("animateIn");
        }
    }
    
    protected override void OnEnable()
    {
        base.OnEnable();

        m_EventBank.Add(
            ZEventBank.Listener<COPPAAgeSetEvent>(OnAgeSet)
            );
    }

    public void FacebookLoginClicked()
    {
        FacebookUtil.Login(LoginLocation.StartScreen);
    }
}
