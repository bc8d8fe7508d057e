/*
 * Signs the player into the active game platform as one queued platform operation and reports the
 * outcome to every registered callback. The queue owner calls StartWork once and then UpdateWork
 * each frame, and both go to TryAuthenticate. TryAuthenticate waits for an entered age, fails for
 * an underage user or a kill switch, and otherwise starts a Google Play sign-in. On success it may
 * link the social account or log the user in through Authentication before reporting true to every
 * callback; on failure each callback gets false.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using leash.core.config.model;
using leash.core.killswitches;
using leash.core.logging;

internal class OperationAuthenticate : PlatformOperation
{
	private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Service, "OperationAuthenticate");
	private static LogEmitter Log { get { return s_LogEmitter; } }

    /// <summary>
    /// Passed on to the Google Play sign-in; a non-silent run also records the first-login flag,
    /// which later lets setup retry silently.
    /// </summary>
    public bool m_bSilent { get; private set; }
    /// <summary>
    /// Set while a sign-in is in flight so the per-frame UpdateWork calls do not start a second
    /// one; cleared when results are reported.
    /// </summary>
    public bool m_bWaitingForAuthenticateResult;

    private List<Action<bool>> m_oReportResultList;

    public OperationAuthenticate(Action<bool> pReportResult, bool bSilent)
    {
        m_oReportResultList = new List<Action<bool>>(2);
        m_oReportResultList.Add(pReportResult);
        m_bSilent = bSilent;
        m_bWaitingForAuthenticateResult = false;
    }

    /// <summary>
    /// Callbacks added while the operation is pending join the list; once it has finished, the new
    /// callback is answered at once with the stored outcome, e.g. a Fail status reports false.
    /// </summary>
    public void AddOrInvokeCallback(Action<bool> pReportResult)
    {
        switch (m_eStatus)
        {
            case Status.Working:
            case Status.None:
                {
                    m_oReportResultList.Add(pReportResult);
                    break;
                }
            default:
                {
                    pReportResult(m_eStatus == Status.Success);
                    break;
                }
        }
    }

    protected override void StartWorkInternal()
    {
        TryAuthenticate();
    }

    protected override void UpdateWorkInternal()
    {
        TryAuthenticate();
    }

    /// <summary>
    /// When the service is authenticated the callbacks get true, with an account link started first
    /// if one is missing; otherwise a login is attempted and reporting waits for OnAuthenticated,
    /// which re-enters this method on success.
    /// </summary>
    protected override void WorkSucceededInternal()
    {
        if (GameMetaPlatform.instance != null)
        {
            if (Authentication.IsAuthenticated)
            {
                if (!Authentication.IsAccountLinked(GameMetaPlatform.instance))
                {
                    LinkSocialAccount.LinkAccount(GameMetaPlatform.instance, OnLinkComplete);
                }
            }
            else
            {
                Authentication.LoginUser(OnAuthenticated, forceDevice: false);
                return;
            }
        }

        m_bWaitingForAuthenticateResult = false;

        foreach (Action<bool> pReportResult in m_oReportResultList)
        {
            pReportResult(true);
        }
    }

    private void OnAuthenticated(bool success)
    {
        if (success)
        {
            // Both outcomes are dispatched to the main thread before the success or failure
            // handling runs.
            Samite.DispatchToMainThread(
                ()=>
                {
                    WorkSucceededInternal();
                }
            );
        }
        else
        {
            Log.Warning("OnAuthenticated", "Authentification failed");
            Samite.DispatchToMainThread(
                ()=>
                {
                    WorkFailedInternal();
                }
            );
        }
    }

    protected override void WorkFailedInternal()
    {
        m_bWaitingForAuthenticateResult = false;

        foreach (Action<bool> pReportResult in m_oReportResultList)
        {
            pReportResult(false);
        }
    }

    void TryAuthenticate()
    {
        
        // if the user isn't on the correct age, never authenticate.
        // if the user has not entered he correct age yet, authenticate only when they have entered the correct age.
        if (!zCurrentUser.instance.HasEnteredAge)
        {
            // Status stays Working, so the next frame's UpdateWork tries again until an age has
            // been entered.
            return;
        }
        if (!zCurrentUser.instance.IsOfAge)
        {
            WorkFailed();
            return;
        }

        if (m_bWaitingForAuthenticateResult)
            return;

        m_bWaitingForAuthenticateResult = true;

        if (GameMetaPlatform.instance.IsAuthenticated())
        {
            WorkSucceeded();
            return;
        }

        if (!m_bSilent)
        {
            ZUserKeys.SetBool("GameMetaPlatformNotFirstLogin", true);
        }

        switch (GameMetaPlatform.instance.m_ePlatformType)
        {
            case GameMetaPlatform.PlatformType.GooglePlay:
                {
                    if (KillSwitchManager.Instance.IsKillSwitchPresent(KillSwitch.GOOGLEPLAY))
                    {
                        WorkFailed();
                        return;
                    }

                    // The callback decides the outcome; until it fires, the waiting flag holds
                    // further attempts off.
                    GooglePlayGames.PlayGamesPlatform.Instance.Authenticate((bool bSuccess) =>
                        {
                            if (bSuccess)
                            {
                                WorkSucceeded();
                                ZEventSystem.Raise(new AndroidPlatformLoginEvent(bSuccess));
                                AnalyticsService.LogEvent_GooglePlaySignIn();
                            }
                            else
                            {
                                WorkFailed();
                            }
                        }, m_bSilent
                    );
                    break;
                }
            case GameMetaPlatform.PlatformType.AppleGameCenter:
                {
                    if (KillSwitchManager.Instance.IsKillSwitchPresent(KillSwitch.GAMECENTER))
                    {
                        WorkFailed();
                        return;
                    }

                    break;
                }
            default:
                {
                    WorkFailed();
                    break;
                }
        }
    }

    // Callbacks
    private void OnLinkComplete(ref LinkSocialAccountResult result)
    {
        if (!result.Success)
            Log.Error(ErrorType.Connectivity, "OnLinkComplete", "Attempt to link account failed");
    }
}
