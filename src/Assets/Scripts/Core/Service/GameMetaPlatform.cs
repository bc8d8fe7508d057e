/*
 * Fronts the player's game platform service: it picks the platform, activates Google Play Games,
 * answers authentication and user-id queries, and fetches server auth codes. Requests that take
 * time go into a queue of PlatformOperation objects, and Update advances only the head of that
 * queue each frame, starting it, updating it while Working and dropping it once it has succeeded
 * or failed. Authentication requests are merged so at most one authentication operation sits in
 * the queue. The static instance is set in Awake and cleared by a shutdown hook, and Setup must
 * run before IsAuthenticated can return true, since the platform type starts as None.
 */
using leash.core.behaviour;
using leash.core.config.model;
using leash.core.datafile;
using leash.core.killswitches;
using leash.core.logging;
using leash.core.shutdown;
using leash.core.subsystems;
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using UnityEngine;
using GooglePlayGames;

public class GameMetaPlatform : BaseBehaviour, ISocialService
{
    public class AuthCodeReceivedEvent : ZGameEvent
    {
    }
    public enum PlatformType
    {
        None = 0,
        GooglePlay = 1,
        AppleGameCenter = 2
    }

    private string publicKeyUrl;
    private string signature;
    private string salt;
    private string timestamp;

    public static GameMetaPlatform instance { get; private set; }
    public PlatformType m_ePlatformType { get; private set; }
    public bool m_bIgnoreAuthentication { get; private set; }
    public bool m_bAutoAuthenticateRequested { get; private set; }
    public bool IsLoggedIn { get { return IsAuthenticated(); } }
    public string UserName { get { return string.Empty; } }
    public string ExternalAuthCode { get; private set; }
    public String LoginSource { get; set; }
    public bool IsKillSwitchEnabled { get { return false; } }
    public string UserID
    {
        get
        {
            switch (m_ePlatformType)
            {
                case PlatformType.GooglePlay:
                    // Only Google Play has a user id; every other platform type, including None
                    // before setup, gives an empty string.
                    return PlayGamesPlatform.Instance.GetUserId();

                default:
                    return string.Empty;
            }
        }
    }
    public SocialServices SocialServiceType
    {
        get
        {
            switch (m_ePlatformType)
            {
                case PlatformType.GooglePlay:
                    return SocialServices.GOOGLEPLAY;

                default:
                    // Any type other than GooglePlay, None included, maps to GAMECENTER.
                    return SocialServices.GAMECENTER;
            }
        }
    }

    private Queue<PlatformOperation> m_pOperationQueue = new Queue<PlatformOperation>();
    private bool m_bDisabled;
    private Action<bool> m_AuthCodeReceivedCallback;

    private GameMetaPlatform() : base(leash.core.logging.LogGroups.Service, "GameMetaPlatform")
    {
    }

    public void Shutdown()
    {
    }

    void Awake()
    {
        instance = this;
        // Clears the static reference at shutdown, so later reads of instance give null rather
        // than this object.
        SubsystemContainerSingleton<GameSystems>.Get<IShutdownHook>().AddHook(() => { instance = null; });
        m_ePlatformType = PlatformType.None;
        ExternalAuthCode = string.Empty;
    }

    public void Setup()
    {
        StartCoroutine(crSetup());
    }
    
    /// <summary>
    /// Sign-out applies only to Google Play; other platform types do nothing.
    /// </summary>
    public void LogOut()
    {
        switch (m_ePlatformType)
        {
            case PlatformType.GooglePlay:
                PlayGamesPlatform.Instance.SignOut();
                ZEventSystem.Raise(new AndroidPlatformLogoutEvent());
                break;
        }
    }

    public bool IsAuthenticated()
    {
        // Only Google Play can report true; None and AppleGameCenter always give false.
        switch (m_ePlatformType)
        {
            case PlatformType.GooglePlay:
                PlayGamesPlatform instance = PlayGamesPlatform.Instance;
                if (instance != null)
                {
                    return instance.IsAuthenticated();
                }
                return false;
        }
        return false;
    }

    // mostly a convenience function to reduce verbosity since most authentications don't need a result
    public void Authenticate(Action<bool> pReportResult = null, bool bSilent = false)
    {
        // A callback is always supplied, so the queued operation never invokes a null callback.
        if (pReportResult == null)
        {
            QueueAuthentication(DefaultAuthenticationCallback, bSilent);
        }
        else
        {
            QueueAuthentication(pReportResult, bSilent);
        }
    }

    private void DefaultAuthenticationCallback(bool success)
    {

    }

    /// <summary>
    /// True while an authentication operation is waiting, running, or finished but not yet dequeued
    /// by a later Update.
    /// </summary>
    public bool IsAuthenticationQueued()
    {
        foreach (var platformOp in m_pOperationQueue)
        {
            OperationAuthenticate authOp = platformOp as OperationAuthenticate;
            if (authOp != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The callback is stored rather than called on success: a good code is saved and announced
    /// through AuthCodeReceivedEvent, whose listener calls the stored callback with true, while a
    /// failure status calls it with false directly. A later call replaces the stored callback. For
    /// other platforms the code is set empty and no callback runs.
    /// </summary>
    public void GetExternalAuthCode(Action<bool> callback)
    {
        m_AuthCodeReceivedCallback = callback;
        switch (m_ePlatformType)
        {
            case PlatformType.GooglePlay:
                {
                    PlayGamesPlatform.Instance.GetServerAuthCode((CommonStatusCodes result, string code) =>
                        {
                            Samite.DispatchToMainThread(() =>
                            {
                                if (result == CommonStatusCodes.Success || result == CommonStatusCodes.SuccessCached)
                                {
                                    ExternalAuthCode = code;
                                    ZEventSystem.Raise(new AuthCodeReceivedEvent());
                                }
                                else
                                {
                                    Log.Warning("GetExternalAuthCode", "Received bad response from GooglePlay: {0}", result);
                                    callback(false);
                                }
                            });
                        }
                    );
                    break;
                }
            case PlatformType.AppleGameCenter:
            default:
                {
                    ExternalAuthCode = string.Empty;
                    break;
                }
        }
    }

    void Update()
    {
        ProcessReportOperationQueue();
    }

    private System.Collections.IEnumerator crSetup()
    {
        m_bDisabled = false;
        m_bIgnoreAuthentication = false;            // No way to explicitly call authentication on a per level basis, so don't allow it
        m_bAutoAuthenticateRequested = false;

        m_ePlatformType = PlatformType.None;

        if (!m_bDisabled)
        {
            // Google Play is chosen unconditionally, then configured with a default client
            // configuration and made the active Social platform.
            m_ePlatformType = PlatformType.GooglePlay;
            var builder = new PlayGamesClientConfiguration.Builder();
            var config = builder.Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();
            
            // A silent sign-in is attempted only when an earlier non-silent authentication has set
            // the first-login flag and no one is signed in.
            if (!IsLoggedIn && ZUserKeys.GetBool("GameMetaPlatformNotFirstLogin", false))
            {
                Authenticate(null, true);
            }
        }

        Log.Info("crSetup", "PlatformType detected as {0}", m_ePlatformType.ToString());
        yield break;
    }

    /// <summary>
    /// One step per frame: a fresh operation (None) is started, a Working one is updated, and a
    /// finished one is dequeued, so the next operation starts on the frame after that.
    /// </summary>
    private void ProcessReportOperationQueue()
    {
        if (m_pOperationQueue.Count <= 0)
            return;

        PlatformOperation peekedOperation = m_pOperationQueue.Peek();
        if (peekedOperation == null)
            return;

        switch (peekedOperation.m_eStatus)
        {
            case PlatformOperation.Status.Working:
                {
                    peekedOperation.UpdateWork();
                    break;
                }
            case PlatformOperation.Status.Success:
            case PlatformOperation.Status.Fail:
                {
                    m_pOperationQueue.Dequeue();
                    break;
                }
            default:
                {
                    peekedOperation.StartWork();
                    break;
                }
        }
    }

    /// <summary>
    /// If an authentication is already queued, the new callback is attached to it and the new
    /// silent flag is ignored; otherwise a new operation joins the back of the queue.
    /// </summary>
    void QueueAuthentication(Action<bool> pReportResult, bool bSilent)
    {
        foreach (var platformOp in m_pOperationQueue)
        {
            OperationAuthenticate authOp = platformOp as OperationAuthenticate;
            if (authOp != null)
            {
                authOp.AddOrInvokeCallback(pReportResult);
                return;
            }
        }

        OperationAuthenticate operation = new OperationAuthenticate(pReportResult, bSilent);
        m_pOperationQueue.Enqueue(operation);
    }

    private void OnEnable()
    {
        ZEventSystem.AddListener<COPPAAgeSetEvent>(new ZEventSystem.EventDelegate<COPPAAgeSetEvent>(OnCOPPAAgeSetEvent));
        ZEventSystem.AddListener<AuthCodeReceivedEvent>(OnAuthCodeReceived);
        ZEventSystem.AddListener<ApplicationPauseEvent>(OnApplicationPauseEvent);
    }
    private void OnDisable()
    {
        ZEventSystem.RemoveListener<COPPAAgeSetEvent>(new ZEventSystem.EventDelegate<COPPAAgeSetEvent>(OnCOPPAAgeSetEvent));
        ZEventSystem.RemoveListener<AuthCodeReceivedEvent>(OnAuthCodeReceived);
        ZEventSystem.RemoveListener<ApplicationPauseEvent>(OnApplicationPauseEvent);
    }

    private void OnCOPPAAgeSetEvent(COPPAAgeSetEvent e)
    {
        // Triggers the first, non-silent sign-in once an of-age user sets their age, provided no
        // earlier non-silent attempt was recorded.
        if (!IsLoggedIn && !ZUserKeys.GetBool("GameMetaPlatformNotFirstLogin", false) && zCurrentUser.instance.IsOfAge)
        {
            Authenticate(null);
        }
    }

    private void OnApplicationPauseEvent(ApplicationPauseEvent e)
    {
    }

    /// <summary>
    /// Completes the request made through GetExternalAuthCode.
    /// </summary>
    private void OnAuthCodeReceived(AuthCodeReceivedEvent e)
    {
        if (m_AuthCodeReceivedCallback != null)
            m_AuthCodeReceivedCallback(true);
    }

    // Callbacks
    private void OnLinkComplete(ref LinkSocialAccountResult result)
    {
        if (!result.Success)
            Log.Error(ErrorType.Connectivity, "OnLinkComplete", "Attempt to link account failed");
    }
}
