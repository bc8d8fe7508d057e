/*
 * Decides whether banner, interstitial, rewarded video and offerwall ads may be shown, and runs
 * each kind from request to reward. Every eligibility check combines the same inputs: player age,
 * spender status, kill switches, the AdGroup and Level attributes from Swrve, installed days,
 * player level and config caps. The debug bypass flags override parts of these checks. Banners and
 * interstitials go through the Google Mobile Ads views held in m_BannerAd and m_InterstitialAd.
 * Rewarded video runs as a chain of event handlers: a ShowVideoAd event, a confirmation dialog,
 * Supersonic rewarded and closed callbacks, and for coin rewards a wait on the static
 * SupersonicCallbackTracker. Awake must run first, because it sets instance and the installed-day
 * count that the static AdsEnabled reads.
 */
#define ENABLE_LOG_INFO
#define ENABLE_LOG_WARNING
using UnityEngine;
using System.Collections;
using System;
using GoogleMobileAds.Api;
using System.Collections.Generic;
using leash.game.localization;

public class zAdManager : MonoBehaviour
{
    #region Internal Constants

    /// <summary>
    /// Fallback for both install-day thresholds when Config has no value. CanShowVideoAd also uses
    /// it as a minimum level.
    /// </summary>
    const int k_DefaultInstalledDays = 15;
    /// <summary>
    /// Level threshold used in place of the Swrve "Level" attribute whenever the AB-testing bypass
    /// is on.
    /// </summary>
    const int k_DefaultAdLevel = 40;
    /// <summary>
    /// Fallback cap for interstitial shows, compared with m_NumOfInterstitialSessionViews.
    /// </summary>
    const int k_DefaultInterstitialSessionViews = 5;

    /// <summary>
    /// Fallback for EA2NumRewardPerDay. With 1, a single claimed reward blocks further video ads
    /// until EA2NumClaimedRewardToday drops below 1 again.
    /// </summary>
    const int k_DefaultNumVideoAdPerDay = 1;
    const int k_DefaultBannerAdCap = 5;     //number of banner Ad shown till the time the app restarts or gets suspended
    /// <summary>
    /// isBannerAdEnabled zeroes m_BannerAdCount once this many hours have passed since the first
    /// banner of the current window. Example: first banner at 10:00 and cap 5; a request at 12:01
    /// resets the count to 0.
    /// </summary>
    const int k_BannerAdResetCounterHrs = 2;

    #endregion

    #region Public AdUnits

    /// <summary>
    /// Inspector values passed as fallbacks to Config.getValue, which is called with the matching
    /// BannerUnitId or InterstitialUnitId key for the current platform.
    /// </summary>
    public string AndroidBannerAdUnitId;
    public string AndroidInterstitialAdUnitId;
    public string IOSBannerAdUnitId;
    public string IOSInterstitialAdUnitId;

    #endregion

    #region SInstance

    /// <summary>
    /// Set in Awake and cleared by the shutdown hook. AdsEnabled is static but reads this, so it
    /// needs a live instance.
    /// </summary>
    public static zAdManager instance { get; private set; }

    #endregion

    /// <summary>
    /// Non-null exactly while a banner exists. IsBannerAdShowing is derived from this field, and
    /// ShowBannerAd destroys any earlier banner before it creates a new one.
    /// </summary>
    BannerView m_BannerAd;
    /// <summary>
    /// Non-null from LoadInterstitialAd until HideInterstitialAd destroys it. This covers the
    /// loading, loaded and showing states.
    /// </summary>
    InterstitialAd m_InterstitialAd;

    /// <summary>
    /// Holds the ShowVideoAd, SupersonicCallbackComplete and AuthenticationSuccess listeners. It is
    /// recreated in OnEnable and emptied in OnDisable.
    /// </summary>
    ZEventBank m_EventBank;

    /// <summary>
    /// Whole days since FirstBootDate, clamped at 0. It is computed once in Awake and not refreshed
    /// later.
    /// </summary>
    int m_NumOfInstalledDays;
    /// <summary>
    /// Incremented on every interstitial Show. Nothing in this class resets it, so the per-session
    /// cap lasts as long as this component does.
    /// </summary>
    int m_NumOfInterstitialSessionViews;

    /// <summary>
    /// Kept in a field because the lambda captures adScreenType, and the same delegate instance is
    /// needed to unsubscribe it in HideInterstitialAd.
    /// </summary>
    EventHandler<EventArgs> m_InterstitialAdLoadedEventDelegate;
    /// <summary>
    /// Set by OnInterstitialAdFailedToLoad and cleared by the loaded and closed handlers.
    /// ShowInterstitialAd refuses to show while it is true.
    /// </summary>
    bool m_FailedToLoadInterstitial = false;

    /// <summary>
    /// Debug menu toggles. The install-day bypass skips the installed-days thresholds, the cap
    /// bypass skips the daily video limit, and the AB-testing bypass forces AdGroup.EnableAds and
    /// k_DefaultAdLevel.
    /// </summary>
    bool m_BypassInstallDays = false;
    bool m_BypassNumCapPerday = false;
    bool m_BypassABTesting = false;
    /// <summary>
    /// Reset in OnShowVideoAd and set by OnRewardedVideoAdRewardedEventComplete. The closed-event
    /// path reads it to choose between the reward dialog and the Cancel/Fail analytics.
    /// </summary>
    bool m_VideoAdRewarded = false;
    /// <summary>
    /// The reward type chosen when the video was requested. Both Supersonic callbacks switch on it,
    /// because the callbacks carry no reward type of their own.
    /// </summary>
    VideoAdType m_LastVideoReward = VideoAdType.Energy;
    /// <summary>
    /// Stored by the rewarded callback. Its reward amount is read later when the credit
    /// confirmation dialog is built.
    /// </summary>
    SupersonicPlacement m_LastSupersonicPlacement = null;
    /// <summary>
    /// Analytics location of the current video request, sent with every EA2 funnel event.
    /// </summary>
    AdLocation m_VideoAdLocation = AdLocation.Unknown;
    /// <summary>
    /// Follows the offerwall init success and fail callbacks. CanShowOfferwall requires it.
    /// </summary>
    bool m_IsOfferwallAvailable = false;
    /// <summary>
    /// Banners shown in the current reset window. The window start is recorded in
    /// m_FirstSeenBannerAdTime when the count goes from 0 to 1.
    /// </summary>
    int m_BannerAdCount = 0;
    DateTime m_FirstSeenBannerAdTime;
    /// <summary>
    /// Set only after InitializeSupersonic reaches the SDK init calls. VideoAdsEnabled and
    /// CanShowOfferwall both require it.
    /// </summary>
    bool m_IsSupersonicInitialized = false;

#region Logging


    /// <summary>
    /// Static so that the static GetSwrveAttribute can log. The Log property returns this same
    /// emitter.
    /// </summary>
    private static leash.core.logging.LogEmitter s_LogEmitter = new leash.core.logging.LogEmitter(
            leash.core.logging.LogGroups.Service,
            "zAdManager");

   
    /// <summary>
    /// Mirrors Supersonic's availability callback. It is only logged in funnel analytics and is not
    /// used to gate showing a video.
    /// </summary>
    public bool isRewardedVideoAvailable { get; private set; }

    private leash.core.logging.LogEmitter Log
    {
        get { return s_LogEmitter; }
    }

    #endregion
  
    void Awake()
    {
        // Set before anything else in Awake so that static callers such as AdsEnabled can reach
        // this component.
        instance = this;

        // Clears the singleton at shutdown so static readers do not keep using a destroyed
        // component.
        leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.core.shutdown.IShutdownHook>().AddHook(
            () =>
            {
                instance = null;
            });

        // Runs here and again on AuthenticationSuccessEvent. If there is no session yet it returns
        // early, and the later authentication retry initializes the SDK.
        InitializeSupersonic();

        // Each toggle starts false and writes straight into the matching m_Bypass field.
        DebugMenu.AddBool("AdManager/BypassInstallDays", false, OnBypassInstallDays);
        DebugMenu.AddBool("AdManager/BypassNumCapPerDay", false, OnBypassNumCapPerDay);
        DebugMenu.AddBool("AdManager/BypassABTesting", false, OnBypassABTesting);

        // The current time is passed as the default date. The save right after persists the user
        // data locally and to the server.
        DateTime fteDate = zCurrentUser.instance.getDate("FirstBootDate", "yyyy-MM-ddTHH:mm:ssK", leash.core.time.AppTime.Now, UserDataStore.LocalAndServer);
        zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Ad Manager Initialized");

        // Example: a first boot 20 days and 5 hours ago gives 20. A stored date in the future
        // would give a negative value, which Max clamps to 0.
        m_NumOfInstalledDays =  Mathf.Max(0, (leash.core.time.AppTime.Now - fteDate).Days);
    }

    /// <summary>
    /// Check if the ads are enabled given the eligibility via ad group, installed days and level. Interstitial, banner ads and offerwall are dependent on this.
    /// </summary>
    /// <value><c>true</c> if ads enabled; otherwise, <c>false</c>.</value>
    public static bool AdsEnabled
    {
        get
        {
            // Checks run in order and return false at the first failing rule: age, spender, kill
            // switches, control group, level, then install days.
            if (!zCurrentUser.instance.IsOfAge)
            {
                return false;
            }

            if(zFriendFlixUser.isSpender())
            {
                return false;
            }

            // Ads are disabled here only when both the banner and the interstitial kill switches
            // are present. One switch alone is left to the per-format checks.
            if (Singleton<leash.core.killswitches.KillSwitchManager>.Instance.IsKillSwitchPresent(leash.core.config.model.KillSwitch.BannerAd) &&
                Singleton<leash.core.killswitches.KillSwitchManager>.Instance.IsKillSwitchPresent(leash.core.config.model.KillSwitch.InterstitialAd))
            {
                return false;
            }

            // Reads the raw attribute instead of the AdGroup property, so the AB-testing bypass
            // does not change this result.
            AdGroup adGroup = GetSwrveAttribute<AdGroup>("AdGroup");

            if (adGroup == AdGroup.ControlGroup)
            {
                return false;
            }

            int level = GetSwrveAttribute<int>("Level");
            var playerProgress = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress>();
            // The player's current level is the last completed index plus one. Example: with index
            // 9 the player is on level 10, which fails against a Swrve Level of 12.
            if (playerProgress.GetLastCompletedLevelIndex() + 1 < level)
            {
                return false;
            }

            int fteDays = instance.m_NumOfInstalledDays;            

            int fteDaysBanner = Config.getValue("BannerAdShowAfterDaysInstalled", k_DefaultInstalledDays);
            int fteDaysInterstitial = Config.getValue("InterstitialAdShowAfterDaysInstalled", k_DefaultInstalledDays);

            // Fails only when the player is below both thresholds. Example: with 10 installed
            // days, a banner threshold of 7 and an interstitial threshold of 15, ads stay enabled
            // because the banner threshold is met.
            if(fteDays < fteDaysInterstitial && fteDays < fteDaysBanner && !instance.m_BypassInstallDays)
            {
                return false;
            }

            return true;            
        }
    }

    /// <summary>
    /// Check if the video ads are enabled given the eligibility via ad group and level
    /// </summary>
    /// <value><c>true</c> if video ads enabled; otherwise, <c>false</c>.</value>
    /// 
    public bool VideoAdsEnabled
    {
        get 
        {
            // Unlike AdsEnabled, this ignores age, spender status, level and install days. Those
            // checks live in CanShowVideoAd.
            if (Singleton<leash.core.killswitches.KillSwitchManager>.Instance.IsKillSwitchPresent(leash.core.config.model.KillSwitch.EA2))
            {
                return false;
            }

            if(!m_IsSupersonicInitialized)
            {
                return false;
            }

            // Uses the AdGroup property, so the AB-testing bypass lets video ads through here.
            if(this.AdGroup == AdGroup.ControlGroup)
            {
                return false;
            }

            // Only a fully unreachable network blocks video ads. Carrier or Wi-Fi reachability
            // both count as online.
            if(Application.internetReachability == NetworkReachability.NotReachable)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Gets the ad group.
    /// </summary>
    /// <value>The ad group.</value>
    ///
    public AdGroup AdGroup
    {
        get
        {
            AdGroup adGroup;
            // The Swrve value is fetched first and then overridden when the bypass is on.
            adGroup = GetSwrveAttribute<AdGroup>("AdGroup");
            if(m_BypassABTesting == true)
            {
                adGroup = AdGroup.EnableAds;
            }

            return adGroup;
        }
    }

    /// <summary>
    /// Gets the ad level.
    /// </summary>
    /// <value>The ad level.</value>
    /// 
    public int AdLevel
    {
        get
        {
            int level;
            // With the bypass on, the Swrve Level is replaced by k_DefaultAdLevel, which is 40.
            level = GetSwrveAttribute<int>("Level");
            if(m_BypassABTesting == true)
            {
                level = k_DefaultAdLevel;
            }

            return level;
        }
    }

    /// <summary>
    /// Reads an attribute of the Swrve "AdvertGroups" resource. Enums are read as strings and
    /// parsed by member name; other types are read directly.
    /// </summary>
    static T GetSwrveAttribute<T>(string swrveAttribute)
    {
        var swrve = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.core.swrve.ISwrve>();
        // Without the Swrve subsystem it returns default(T): 0 for Level, and the enum member with
        // value 0 for AdGroup.
        if (swrve == null)
        {
            s_LogEmitter.Warning("GetSwrveAttribute", "SWRVE is not initialized yet!");
            return default(T);
        }

        if (typeof(T).IsEnum)
        {
            // The string "InternalAds" is passed as the fallback value. Enum.Parse throws if the
            // resulting string is not a member name of T.
            string enumValue = swrve.GetResourceAttribute<string>("AdvertGroups", swrveAttribute, "InternalAds");
            s_LogEmitter.Info("GetSwrveAttribute", "swrveAttribute: {0}\t{1}", swrveAttribute, enumValue);
            return (T)Enum.Parse(typeof(T), enumValue);
        }
        else
        {
            // This first read is only for the log line. The value returned comes from a second
            // identical read.
            T temp = (swrve.GetResourceAttribute<T>("AdvertGroups", swrveAttribute, default(T)));            
            s_LogEmitter.Info("GetSwrveAttribute", "swrveAttribute: {0}\t{1}", swrveAttribute, temp.ToString());

            return swrve.GetResourceAttribute<T>("AdvertGroups", swrveAttribute, default(T));
        }
    }

    void OnAuthenticationSuccess(AuthenticationSuccessEvent e)
    {
        // Retries SDK setup once a session exists, since the call from Awake returns early without
        // one.
        InitializeSupersonic();
    }

    void InitializeSupersonic()
    {
        Log.Info("InitializeSupersonic", "Initializing Supersonic...");

        UserSession session = Authentication.Session;

        // Leaves m_IsSupersonicInitialized false, which keeps video ads and the offerwall disabled
        // until the retry succeeds.
        if(session == null)
        {
            Log.Info("InitializeSupersonic", "Session is null, cannot configure Supersonic agent.");
            return;
        }

        string userId = AuthTicket.AnonymousId;
        string appKey = leash.core.config.ConfigSettings.SupersonicAppKey;

        // The agent is started, and client-side callbacks are configured, before the offerwall and
        // rewarded video products are initialized with the app key and anonymous user id.
        Supersonic.Agent.start();

        //client side callbacks aren't 100% accurate with the view logic, and we need to update our analytics
        // to be driven by server callbacks, not these events from Supersonic regarding ad views
        SupersonicConfig.Instance.setClientSideCallbacks(true);
        Supersonic.Agent.initOfferwall(appKey, userId);
        Supersonic.Agent.initRewardedVideo(appKey, userId);
        // Set only after both init calls have been made. Their results come back later through the
        // offerwall and rewarded video init callbacks.
        m_IsSupersonicInitialized = true;

        Log.Info("OnAuthenticationSuccess", "Supersonic initialized successfully with anonymousId: {0}", userId);
    }

    void OnBypassNumCapPerDay(bool bypass)
    {
        m_BypassNumCapPerday = bypass;
    }

    void OnBypassInstallDays(bool bypass)
    {
        m_BypassInstallDays = bypass;
    }

    void OnBypassABTesting(bool bypass)
    {
        m_BypassABTesting = bypass;
    }

    /// <summary>
    /// Subscribes to the static SupersonicEvents while enabled. OnDisable removes the same set, so
    /// a disabled component receives no SDK callbacks.
    /// </summary>
    void OnEnable()
    {
        SupersonicEvents.onOfferwallInitSuccessEvent += OfferwallInitSuccessEvent;
        SupersonicEvents.onOfferwallInitFailEvent += OfferwallInitFailEvent;
        SupersonicEvents.onOfferwallAdCreditedEvent += OfferwallAdCreditedEvent;
        SupersonicEvents.onOfferwallShowFailEvent += OfferwallShowFailEvent;
        SupersonicEvents.onGetOfferwallCreditsFailEvent += GetOfferwallCreditsFailEvent;

        SupersonicEvents.onRewardedVideoInitSuccessEvent += RewardedVideoInitSuccessEvent;
        SupersonicEvents.onRewardedVideoInitFailEvent += RewardedVideoInitFailEvent;
        SupersonicEvents.onVideoAvailabilityChangedEvent += VideoAvailabilityChangedEvent;
        SupersonicEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
        SupersonicEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;

        // Each listener routes a game event into this class: a video request, the server callback
        // result for coin rewards, and authentication for the Supersonic retry.
        m_EventBank = new ZEventBank
        (
            ZEventBank.Listener<ShowVideoAd>(OnShowVideoAd),
            ZEventBank.Listener<leash.core.wallet.supersonic.SupersonicCallbackCompleteEvent>(OnSupersonicCallbackComplete),
            ZEventBank.Listener<AuthenticationSuccessEvent>(OnAuthenticationSuccess)
        );

    }

    void OnDisable()
    {
        // These removals mirror the subscriptions in OnEnable. Each handler added there needs a
        // matching removal here, or the static event keeps a reference to this component.
        SupersonicEvents.onOfferwallInitSuccessEvent -= OfferwallInitSuccessEvent;
        SupersonicEvents.onOfferwallInitFailEvent -= OfferwallInitFailEvent;
        SupersonicEvents.onOfferwallAdCreditedEvent -= OfferwallAdCreditedEvent;
        SupersonicEvents.onOfferwallShowFailEvent -= OfferwallShowFailEvent;
        SupersonicEvents.onGetOfferwallCreditsFailEvent -= GetOfferwallCreditsFailEvent;

        SupersonicEvents.onRewardedVideoInitSuccessEvent -= RewardedVideoInitSuccessEvent;
        SupersonicEvents.onRewardedVideoInitFailEvent -= RewardedVideoInitFailEvent;
        SupersonicEvents.onVideoAvailabilityChangedEvent -= VideoAvailabilityChangedEvent;
        SupersonicEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
        SupersonicEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;

        // Drops the event bank listeners. OnEnable builds a new bank on the next enable.
        m_EventBank.RemoveAll();
    }

    void OnApplicationPause(bool paused)
    {
        // Forwards app suspend and resume to the Supersonic agent.
        if (paused)
        {
            Supersonic.Agent.onPause();
        }
        else
        {
            Supersonic.Agent.onResume();
        }
    }

    /// <summary>
    /// Determines what reward to give user for watching a video ad
    /// Returns by priority: Energy, Coin when out of coins, otherwise TileDrop
    /// </summary>
    /// <returns>The video ad reward type.</returns>
    public static VideoAdType GetVideoAdRewardType()
    {
        // Energy while lives are not maxed. With lives maxed it is Coin when the coin balance is 0
        // or below, and TileDrop otherwise.
        VideoAdType type = VideoAdType.Energy;

        if (type == VideoAdType.Energy)
        {
            if(!leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerLives>().maxed)
            {
                type = VideoAdType.Energy;
            }
            else if(zFriendFlixUser.coins() <= 0)
            {
                type = VideoAdType.Coin;
            }
            else
            {
                type = VideoAdType.TileDrop;
            }
        }

        return type;
    }

    public bool CanShowVideoAd()
    {
        // canShow covers SDK state, the kill switch, the ad group and the network. isEligibleEA2
        // covers progress, the daily cap, level and the reward type.
        bool canShow = VideoAdsEnabled;

        int currentLevel = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress>().GetLastCompletedLevelIndex() + 1;
        // The current level is compared with k_DefaultInstalledDays, which is 15. Setting
        // EA2ByPassFTUECompletion to false in config removes this requirement.
        bool isEligibleEA2 = currentLevel >= k_DefaultInstalledDays || !Config.getValue("EA2ByPassFTUECompletion", true);

        int numClaimedRewardToday = ZUserKeys.GetInt("EA2NumClaimedRewardToday", 0);
        // Example: with the default cap of 1 and one reward already claimed today, 1 < 1 fails,
        // and only the debug cap bypass lets it through.
        isEligibleEA2 &= numClaimedRewardToday < Config.getValue("EA2NumRewardPerDay", k_DefaultNumVideoAdPerDay) || m_BypassNumCapPerday;
        // AdLevel honours the AB-testing bypass, giving 40 when that bypass is on.
        isEligibleEA2 &= currentLevel >= AdLevel;

        VideoAdType videoAdRewardType = zAdManager.GetVideoAdRewardType();
        // An Energy reward also requires lives that are not maxed, and the game must not be in the
        // OrangeThroneMap state.
        if (videoAdRewardType == VideoAdType.Energy)
        {
            var playerLives = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerLives>();
            isEligibleEA2 &= playerLives != null && !playerLives.maxed && 
                             leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>().gameState != leash.game.state.eStates.OrangeThroneMap;
        }

        Log.Info("CanShowVideoAd", "canShow: {0}, eligible: {1}", canShow, isEligibleEA2);
        return canShow && isEligibleEA2;
    }

    void OnShowVideoAd(ShowVideoAd e)
    {
        // Resets per-request state so that a reward flag from a previous video cannot carry over
        // into this one.
        m_VideoAdRewarded = false;
        m_LastVideoReward = e.m_videoAdType;
        m_VideoAdLocation = e.m_adLocation;
        string videoAdRewardTypeString = string.Empty;

        // Chooses the localized reward name inserted into the confirmation message. Any other
        // reward type shows "Unknown".
        switch (e.m_videoAdType)
        {
            case VideoAdType.Energy:
                videoAdRewardTypeString = PetsLocalization.Get("strings", "#UI_FreeLife"); 
                break;
            case VideoAdType.TileDrop:
                videoAdRewardTypeString = PetsLocalization.Get("strings", "#HTP_T_Combos");
                break;
            case VideoAdType.Coin:
                videoAdRewardTypeString = PetsLocalization.Get("strings", "#UI_GiftCoins");
                break;
            default:
                videoAdRewardTypeString = "Unknown";
                break;
        }

        // Showing the video is deferred until the player answers the dialog, which calls
        // OnConfirmationCallback.
        ZEventSystem.Raise(new ShowConfirmationDialogEvent(
            PetsLocalization.Get("strings", "#Watch_Video"),
            PetsLocalization.Get("strings", "#UI_VideoAd_Confirmation_Msg", videoAdRewardTypeString),
            OnConfirmationCallback
            ));

        AnalyticsService.LogCustomEvent_EA2Funnel(m_VideoAdLocation.ToString(), 
            isRewardedVideoAvailable,
            "Click",
            string.Empty
            );
    }

    void OnConfirmationCallback(bool accepted)
    {
        // On accept, music is muted, the callback tracker is reset, and then the video is shown.
        // RewardedVideoAdClosedEvent restores the music.
        if (accepted == true)
        {
            Assets.Pets.Scripts.IAudioManager audio = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>();
            if (audio != null)
            {
                audio.MuteMusicVolume();
            }

            // Must run before the video starts, so a completed state left over from an earlier
            // coin video cannot end the next wait early.
            SupersonicCallbackTracker.Start();

            Supersonic.Agent.showRewardedVideo();
        }
        else
        {            
            // On decline, no video is shown. The popup flow is told to continue and a Cancel/Fail
            // funnel event is logged.
            ZEventSystem.Raise(new RequestShowForPopupDestroy());

            AnalyticsService.LogCustomEvent_EA2Funnel(m_VideoAdLocation.ToString(), 
                isRewardedVideoAvailable,
                "Cancel",
                 "Fail"
            );
        }
    }

    /// <summary>
    /// Shows the banner ad.
    /// </summary>
    /// <param name="adScreenType">Ad screen type.</param>
    public void ShowBannerAd(BannerAdLocation adScreenType)
    {
        Log.Info("ShowBannerAd", "AdManager: Showing banner ad for AdScreenType: {0}", adScreenType);

        // isBannerAdEnabled can also reset the banner count as a side effect.
        if (!isBannerAdEnabled(adScreenType))
        {
            Log.Info("ShowBannerAd", "AdManager: AdScreenType: {0} is disabled, won't show banner ad.", adScreenType);
            return;
        }

        // Only one banner exists at a time. The old one is destroyed before the new one is
        // created.
        if (m_BannerAd != null)
        {
            Log.Info("ShowBannerAd", "AdManager: Banner ad already visible, will automatically hide it first.");
            HideBannerAd();
        }

        string adUnitId;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // The config key for the current platform wins, and the inspector field is the
            // fallback.
            adUnitId = Config.getValue("BannerUnitIdIOS", IOSBannerAdUnitId);
        }
        else
        {
            adUnitId = Config.getValue("BannerUnitIdAndroid", AndroidBannerAdUnitId);
        }

        // Banner size is dependent on device

        AdSize bannerAdSize = AdSize.Banner;       

        // Tablets get the Leaderboard size and other devices the standard Banner size. The chosen
        // size is logged as "WidthxHeight".
        if (RenrobexPlugin.Instance.isTablet())       
        {
            bannerAdSize = AdSize.Leaderboard;
        }
                     
        AnalyticsService.LogCustomEvent_BannerAdServed(
            Enum.GetName(typeof(BannerAdLocation), adScreenType),
            string.Format("{0}x{1}", bannerAdSize.Width, bannerAdSize.Height)
        );

        // The banner is anchored to the top of the screen and loaded with a default request built
        // with no extra options.
        m_BannerAd = new BannerView(adUnitId, bannerAdSize, AdPosition.Top);

        AdRequest.Builder builder = new AdRequest.Builder();

        AdRequest request = builder.Build();
               
        m_BannerAd.LoadAd(request);

        // The first banner of a window records its start time, which isBannerAdEnabled compares
        // with the two-hour reset.
        if (m_BannerAdCount == 0)
        {
            m_FirstSeenBannerAdTime = leash.core.time.AppTime.Now;
        }

        m_BannerAdCount++;

        // Tells listeners that a banner is now shown for this location.
        ZEventSystem.Raise(new BannerAdEvent(true, adScreenType));
    }

    /// <summary>
    /// Hides the banner ad.
    /// </summary>
    public void HideBannerAd()
    {
        Log.Info("HideBannerAd", "AdManager: Hiding banner ad");

        // Destroying the view and clearing the field keeps IsBannerAdShowing accurate.
        if (m_BannerAd != null)
        {
            m_BannerAd.Destroy();
            m_BannerAd = null;
        }

        // A hidden notification is raised even when no banner existed, always with the
        // ENERGY_DIALOG location.
        ZEventSystem.Raise(new BannerAdEvent(false, BannerAdLocation.ENERGY_DIALOG));
    }

    /// <summary>
    /// Check if there's a banner ad showing.
    /// </summary>
    /// <returns><c>true</c>, if banner ad showing, <c>false</c> otherwise.</returns>
    public bool IsBannerAdShowing()
    {
        return m_BannerAd != null;
    }

    bool isBannerAdEnabled(BannerAdLocation adScreenType)
    {
        // Stricter than interstitials: the Swrve AdGroup must be exactly EnableAds unless the
        // AB-testing bypass is on.
        if (!zCurrentUser.instance.IsOfAge)
        {
            return false;
        }

        // The count resets only when a banner is requested. m_FirstSeenBannerAdTime starts at
        // DateTime's minimum, so the first check always takes this branch while the count is
        // already 0.
        if (leash.core.time.AppTime.Now > m_FirstSeenBannerAdTime.AddHours(k_BannerAdResetCounterHrs))
        {
            m_BannerAdCount = 0;
        }

        int adLevel = k_DefaultAdLevel;
        if (m_BypassABTesting == false)
        {
            AdGroup adGroup = GetSwrveAttribute<AdGroup>("AdGroup");
            if (adGroup != AdGroup.EnableAds)
            {
                return false;
            }

            adLevel = GetSwrveAttribute<int>("Level");
        }

        int fteDaysBanner = Config.getValue("BannerAdShowAfterDaysInstalled", k_DefaultInstalledDays);
        // Rejects when the player is below the install-day threshold, is a spender, or has reached
        // the banner cap. Example: with a cap of 5 and m_BannerAdCount at 5, no more banners show
        // until the two-hour reset.
        if ((m_NumOfInstalledDays < fteDaysBanner && !m_BypassInstallDays) ||
            (zFriendFlixUser.isSpender() || m_BannerAdCount >= Config.getValue("BannerAdCapPerSessionOrTwoHrs", k_DefaultBannerAdCap) ))
        {
            return false;
        }

        // The remaining rules are the banner kill switch, player level against adLevel, and the
        // exclusion list. The list is matched against the enum name, so it must hold names such as
        // "ENERGY_DIALOG".
        return (!Singleton<leash.core.killswitches.KillSwitchManager>.Instance.IsKillSwitchPresent(leash.core.config.model.KillSwitch.BannerAd) &&
               (leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress>().GetLastCompletedLevelIndex() + 1 >= adLevel 
                && !Config.getValue("BannerAdExclusionList", new List<string>()).Contains(adScreenType.ToString()))
               );
    }

    #region Supersonic

    void OfferwallInitSuccessEvent()
    {
        // CanShowOfferwall reads this flag. A later init failure sets it back to false.
        m_IsOfferwallAvailable = true;
        Log.Info("OfferwallInitSuccessEvent", "I got OfferwallInitSuccessEvent");
    }

    void OfferwallInitFailEvent(SupersonicError error)
    {
        m_IsOfferwallAvailable = false;
        Log.Info("OfferwallInitFailEvent", "I got OfferwallInitFailEvent,  code : {0}, description : {1} ",
                error.getCode(), error.getDescription());
    }

    void OfferwallShowFailEvent(SupersonicError error)
    {
        Log.Info("OfferwallShowFailEvent", "I got OfferwallShowFailEvent, code : {0}, description : {1} ",
                        error.getCode(), error.getDescription());
    }

    void OfferwallAdCreditedEvent(Dictionary<string, object> dict)
    {
        // Both log values come from the "credits" and "totalCredits" keys of the callback
        // dictionary.
        Log.Info("OfferwallAdCreditedEvent", "I got OfferwallAdCreditedEvent, current credits = {0}  totalCredits = {1}", dict["credits"], dict["totalCredits"]);
        // Awards the "credits" value, converted to int, as coins earned from the offerwall. A
        // dialog and an analytics event follow.
        zFriendFlixUser.EarnCoinsFromGrind("OfferWall", 1, System.Convert.ToInt32(dict["credits"]), true);
        ZEventSystem.Raise(new DisplayDialogEvent("Credit received" + dict["credits"], 0f, null, null));
        AnalyticsService.LogCustomEvent_OfferwallAdReward("Coins");
    }

    void GetOfferwallCreditsFailEvent(SupersonicError error)
    {
        Log.Info("GetOfferwallCreditsFailEvent", "I got GetOfferwallCreditsFailEvent, code : {0}, description : {1} ",
                        error.getCode(), error.getDescription());
    }

    public bool CanShowOfferwall()
    {
        int adLevel = k_DefaultAdLevel;
        if (m_BypassABTesting == false)
        {
            AdGroup adGroup = GetSwrveAttribute<AdGroup>("AdGroup");
            // Both the control group and the internal-ads group are excluded unless the AB-testing
            // bypass is on.
            if (adGroup == AdGroup.ControlGroup || adGroup == AdGroup.InternalAds)
            {
                return false;
            }
            adLevel = GetSwrveAttribute<int>("Level");
        }

        int fteDaysOfferwall = Config.getValue("OfferwallEligbilityDaysPlayed", 0);
        // Both thresholds default to 0, so with no config only the SDK state, the kill switch and
        // the level decide.
        int oywEligbilitySpend = Config.getValue("OfferwallEligbilitySpend", 0);
        int coinsSpent = ZUserKeys.GetInt("CoinsSpent", 0);

        // The final clause means coinsSpent must be at least the configured spend. Example: a
        // threshold of 500 with 300 spent returns false.
        return m_IsSupersonicInitialized &&
               m_IsOfferwallAvailable && 
               !Singleton<leash.core.killswitches.KillSwitchManager>.Instance.IsKillSwitchPresent(leash.core.config.model.KillSwitch.Offerwall) && 
               (m_NumOfInstalledDays >= fteDaysOfferwall || m_BypassInstallDays) &&
               leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress>().GetLastCompletedLevelIndex() + 1 >= adLevel &&
               !(coinsSpent < oywEligbilitySpend);
    }


    // VIDEO Evemts

    void RewardedVideoInitSuccessEvent ()
    {
        Log.Info("RewardedVideoInitSuccessEvent", "SuperSonic RewardedVideoInitSuccessEvent");
    }

    void RewardedVideoInitFailEvent (SupersonicError error)
    {
        Log.Info("RewardedVideoInitFailEvent", "SuperSonic RewardedVideoInitFailEvent code {0}: {1}", error.getCode(), error.getDescription());
    }

    void VideoAvailabilityChangedEvent (bool available)
    {
        // Availability is recorded for analytics only.
        isRewardedVideoAvailable = available;
        Log.Info("VideoAvailabilityChangedEvent", "SuperSonic VideoAvailabilityChangedEvent: {0}", available.ToString());
    }

    void RewardedVideoAdRewardedEvent(SupersonicPlacement placement)
    {
        // The reward amount comes from Supersonic's placement, not from the chosen reward type.
        int count = placement.getRewardAmount();

        // Kept so that the credit dialog built after the close event can show this amount.
        m_LastSupersonicPlacement = placement;

        Log.Info("RewardedVideoAdRewardedEvent", "Award: {0}, amoint: {1}, placement: {2}", m_LastVideoReward.ToString(), count, placement.getPlacementName());

        // Non-coin rewards are confirmed at once, which counts the daily claim and sets
        // m_VideoAdRewarded. Coin rewards wait for the server callback result instead.
        if (m_LastVideoReward != VideoAdType.Coin)
        {
            OnRewardedVideoAdRewardedEventComplete(true);
        }

        switch(m_LastVideoReward)
        {
            case VideoAdType.Energy:
                {
                    // Energy grants lives and TileDrop grants a random pre-game powerup, both for
                    // the placement amount. The default branch grants coins directly.
                    zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.life, count, true, "VideoReward", false);
                    break;
                }
            case VideoAdType.TileDrop:
                {
                    zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.RandomPreGamePowerup, count, true, "VideoReward", true);
                    break;
                }
            case VideoAdType.Coin:
                {
                    // For coins, the wallet service's check is started unless one is already
                    // running. Its result comes back as a SupersonicCallbackCompleteEvent.
                    if (!Singleton<leash.core.wallet.supersonic.SupersonicWalletService>.Instance.RequestInProgress)
                    {
                        Log.Info("RewardedVideoAdRewardedEvent", "Starting coroutine to check for server callback completion");
                        StartCoroutine(Singleton<leash.core.wallet.supersonic.SupersonicWalletService>.Instance.RequestSupersonicCallbackCompletionStatus());        
                    }
                    else
                    {
                        Log.Info("RewardedVideoAdRewardedEvent", "Already checking for server callback completion.  No further action taken.");
                    }

                    break;
                }
            default:
                {
                    zFriendFlixUser.acceptGift(zFriendFlixUser.GiftTypes.Coins, count, true, "VideoReward", true);
                    break;
                }
        }
    }

    void OnSupersonicCallbackComplete(leash.core.wallet.supersonic.SupersonicCallbackCompleteEvent e)
    {
        // Records the server result in the tracker. This ends the wait in
        // WaitForSupersonicCallbackCompletionStatus, and the same result is then applied to the
        // reward.
        SupersonicCallbackTracker.End(e.IsSuccessful);
        Log.Info("OnSupersonicCallbackComplete", "Server callback complete.  Callback was processed successfully: {0}", SupersonicCallbackTracker.Success);
        OnRewardedVideoAdRewardedEventComplete(SupersonicCallbackTracker.Success);
    }

    void OnRewardedVideoAdRewardedEventComplete(bool success)
    {
        Log.Info("OnRewardedVideoAdRewardedEventComplete", "Coin award: {0}", m_LastVideoReward == VideoAdType.Coin);

        if(success)
        {
            AnalyticsService.LogCustomEvent_EA2AdReward(Enum.GetName(typeof(VideoAdType), m_LastVideoReward));
            Log.Info("OnRewardedVideoAdRewardedEventComplete", "Event completed successfully.");

            // A success increments the claimed-today count read by CanShowVideoAd and stores
            // today's date. This class never decrements the count.
            int numClaimedRewardToday = ZUserKeys.GetInt("EA2NumClaimedRewardToday", 0);

            ZUserKeys.SetInt("EA2NumClaimedRewardToday", numClaimedRewardToday + 1);
            ZUserKeys.SetDate("EA2LastClaimRewardDate", leash.core.time.AppTime.Now.Date, "yyyy-MM-ddTHH:mm:ssK");

            // The close path reads this flag to decide between the reward dialog and the failure
            // analytics.
            m_VideoAdRewarded = true;
        }
        else
        {
            Log.Warning("OnRewardedVideoAdRewardedEventComplete", "Failed to determine state of Supersonic callback on server.  Unable to update currency or send analytics.");

            // If the close event has not yet been handled, it will report this video as not
            // rewarded.
            m_VideoAdRewarded = false;
        }
        
    }

    void RewardedVideoAdClosedEvent()
    {
        // Music is restored here because it was muted when the video was accepted.
        Log.Info("RewardedVideoAdClosedEvent", "Coin award: {0}", m_LastVideoReward == VideoAdType.Coin);

        string adRewardName = string.Empty;

        Assets.Pets.Scripts.IAudioManager audio = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>();
        if(audio != null)
        {
            audio.RestoreMusicVolume();
        }

        // Chooses the localized reward name for the closing dialog. Coins take the asynchronous
        // path.
        switch (m_LastVideoReward)
        {
            case VideoAdType.Energy:
                {
                    adRewardName = PetsLocalization.Get("strings", "#UI_FreeLife");
                    break;
                }
            case VideoAdType.TileDrop:
                {
                    adRewardName = PetsLocalization.Get("strings", "#HTP_T_Combos");
                    break;
                }
            case VideoAdType.Coin:
                {
                    Log.Info("RewardedVideoAdClosedEvent", "Coin reward: cannot immediately complete this event.  Must wait for confirmation of server callback completion.");

                    Log.Info("RewardedVideoAdClosedEvent", "Callback complete: {0} | Callback successful: {1}", SupersonicCallbackTracker.IsComplete, SupersonicCallbackTracker.Success);
                    
                    adRewardName = PetsLocalization.Get("strings", "#UI_GiftCoins");
                    // The coin result may not be known yet, so completion is deferred to a
                    // coroutine that waits on the tracker.
                    StartCoroutine(WaitForSupersonicCallbackCompletionStatus(adRewardName));
                    break;
                }
            default:
                {
                    adRewardName = string.Empty;
                    break;
                }
        }

        // Non-coin videos finish at once, using whatever m_VideoAdRewarded holds now. That is true
        // only if the rewarded callback has already run.
        if(m_LastVideoReward != VideoAdType.Coin) OnRewardedVideoAdClosedEventComplete(m_VideoAdRewarded, adRewardName);
    }

    private IEnumerator WaitForSupersonicCallbackCompletionStatus(string displayName)
    {
        Log.Info("WaitForSupersonicCallbackCompletionStatus", "Waiting for completion status.");

        // A busy dialog covers the wait and is hidden again once the tracker reports completion.
        ZEventSystem.Raise(new ShowBusyDialogEvent(true));

        // Starts the server check if the rewarded callback did not start it, for example when the
        // close arrives first.
        if(!Singleton<leash.core.wallet.supersonic.SupersonicWalletService>.Instance.RequestInProgress)
        {
            Log.Info("WaitForSupersonicCallbackCompletionStatus", "Haven't started checking for callback status.  Starting now.");
            StartCoroutine(Singleton<leash.core.wallet.supersonic.SupersonicWalletService>.Instance.RequestSupersonicCallbackCompletionStatus());
        }

        // Polls once per frame until SupersonicCallbackTracker.End has been called from
        // OnSupersonicCallbackComplete.
        while(!SupersonicCallbackTracker.IsComplete)
        {
            yield return null;
        }

        ZEventSystem.Raise(new ShowBusyDialogEvent(false));

        Log.Info("WaitForSupersonicCallbackCompletionStatus", "Callback complete.  Success status: {0}", SupersonicCallbackTracker.Success);
        // By now OnRewardedVideoAdRewardedEventComplete has run with the same result, so
        // m_VideoAdRewarded reflects the server outcome.
        OnRewardedVideoAdClosedEventComplete(m_VideoAdRewarded, displayName);
    }

    void OnRewardedVideoAdClosedEventComplete(bool videoAdRewarded, string displayName)
    {
        Log.Info("OnRewardedVideoAdClosedEventComplete", "Coin award: {0}", m_LastVideoReward == VideoAdType.Coin);

        string adRewardDialogName = string.Empty;

        // A granted reward shows a credit dialog named after the reward. TileDrop uses the powerup
        // most recently gifted by acceptGift.
        if (videoAdRewarded)
        {
            Log.Info("OnRewardedVideoAdClosedEventComplete", "Video ad reward was granted, showing confirmation dialog.");

            switch (m_LastVideoReward)
            {
                case VideoAdType.Energy:
                    {
                        adRewardDialogName = zFriendFlixUser.GiftTypes.life.ToString();
                        break;
                    }
                case VideoAdType.TileDrop:
                    {
                        adRewardDialogName = zFriendFlixUser.instance.LastRandomPowerupGifted.ToString();
                        break;
                    }
                case VideoAdType.Coin:
                    {        
                        adRewardDialogName = zFriendFlixUser.GiftTypes.Coins.ToString();
                        break;
                    }
                default:
                    {
                        adRewardDialogName = "Unknown";
                        break;
                    }
            }
            // The amount shown comes from the stored placement, which is set whenever a reward has
            // been confirmed.
            ZEventSystem.Raise(new ShowCreditConfirmationEvent
                                    (
                                        new zCrazyKitchenCredits.Credit(
                                            adRewardDialogName,
                                            m_LastSupersonicPlacement.getRewardAmount(),
                                            PetsLocalization.Get("strings", "#UI_VideoAd_Rewarded", displayName),
                                            zFriendFlixUser.GetIncentivizedInviteAnalyticsSource()
                                        )
                                    )
            );

            // Completes the EA2 funnel as Watch/Complete. An ungranted reward is logged as
            // Cancel/Fail, the same as a declined confirmation.
            AnalyticsService.LogCustomEvent_EA2Funnel(m_VideoAdLocation.ToString(),
                                                      isRewardedVideoAvailable,
                                                      "Watch",
                                                      "Complete");
        }
        else
        {
            Log.Info("OnRewardedVideoAdClosedEventComplete", "Video ad reward was not granted");
            AnalyticsService.LogCustomEvent_EA2Funnel(m_VideoAdLocation.ToString(),
                                                      isRewardedVideoAvailable,
                                                      "Cancel",
                                                      "Fail");
        }
    }

    /// <summary>
    /// Shared static state between the accept step, the server callback handler and the waiting
    /// coroutine for coin rewards. Start resets it, End sets it, and the waiting coroutine only
    /// reads it.
    /// </summary>
    private static class SupersonicCallbackTracker
    {
        private static bool s_IsComplete;
        private static bool s_Success;

        static SupersonicCallbackTracker()
        {
        }

        public static bool IsComplete
        {
            get { return s_IsComplete; }
        }
        public static bool Success
        {
            get { return s_Success; }
        }

        /// <summary>
        /// Both flags go false, so IsComplete stays false until End is called for this video.
        /// </summary>
        public static void Start()
        {
            s_IsComplete = false;
            s_Success = false;
        }

        /// <summary>
        /// Marks completion and records whether the server callback succeeded.
        /// </summary>
        public static void End(bool success)
        {
            s_IsComplete = true;
            s_Success = success;
        }
    }

    #endregion
    #region InterstitialAds

    /// <summary>
    /// Are we in the middle of loading the ad?
    /// 
    /// Soon after calling LoadInterstitialAd this will be true, and will remain true until the OnInterstitialAdLoaded or OnInterstitialAdFailedToLoad event
    /// </summary>
    public bool IsInterstitialAdLoading()
    {
        // True while any interstitial object exists: loading, loaded or showing, until
        // HideInterstitialAd clears it.
        return m_InterstitialAd != null;
    }

    /// <summary>
    /// Has the interstitial ad been loaded and ready to be shown
    /// 
    /// After OnInteritialAdLoaded gets raised, this will be true until you call ShowInterstitialAd or LoadInterstitialAd
    /// </summary>
    public bool IsInterstitialAdLoaded()
    {
        // IsLoaded is asked only when an ad object exists, so this returns false rather than
        // failing when none does.
        return m_InterstitialAd != null && m_InterstitialAd.IsLoaded();
    }

    /// <summary>
    /// Load the interstitial ad, will auto show the ad when it loads
    /// </summary>
    /// <param name="adScreenType">Ad screen type.</param>
    public void LoadInterstitialAd(InterstitialAdLocation adScreenType)
    {
        Log.Info("LoadInterstitialAd", "AdManager: Loading interstitial ad for AdScreenType: {0}", adScreenType);

        // The same eligibility check runs again in ShowInterstitialAd when the load completes.
        if (!isInterstitialEnabled(adScreenType))
        {
            Log.Info("LoadInterstitialAd", "AdManager: AdScreenType: {0} is disabled, won't load interstitial ad.", adScreenType);
            return;
        }

        // Cleanup possible interstitial first
        if (m_InterstitialAd != null)
        {
            Log.Info("LoadInterstitialAd", "AdManager: Intersititial ad already loaded, will automatically unload it first.");
            // Unsubscribes and destroys the previous ad, and restores the music volume, before a
            // new ad is created.
            HideInterstitialAd();
        }

        // This way we can remove it when unload
        m_InterstitialAdLoadedEventDelegate = (object sender, System.EventArgs args) =>
        {
            // The loaded handler shows the ad straight away for the same location, which makes
            // loading and showing a single step.
            OnInterstitialAdLoaded(sender, args, adScreenType);
        };

        string adUnitId;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            adUnitId = Config.getValue("InterstitialUnitIdIOS", IOSInterstitialAdUnitId);
        }
        else
        {
            adUnitId = Config.getValue("InterstitialUnitIdAndroid", AndroidInterstitialAdUnitId);
        }

        // The ad unit id comes from config when the platform key is set, otherwise from the
        // inspector field.
        m_InterstitialAd = new InterstitialAd(adUnitId);

        // Register for ad events.
        m_InterstitialAd.AdClosed += OnInterstitialAdClosed;
        m_InterstitialAd.AdLoaded += m_InterstitialAdLoadedEventDelegate;
        m_InterstitialAd.AdFailedToLoad += OnInterstitialAdFailedToLoad;

        // The served analytics event is logged when the load is requested, before the load
        // succeeds or fails.
        AnalyticsService.LogCustomEvent_InterstitialAdServed(Enum.GetName(typeof(InterstitialAdLocation), adScreenType), "Interstitial");

        // Load the interstitial with the request.
        AdRequest.Builder builder = new AdRequest.Builder();
        AdRequest request = builder.Build();

        // Load initiated.
        m_InterstitialAd.LoadAd(request);
    }

    /// <summary>
    /// Raised when the InterstitialAd got closed
    /// </summary>
    void OnInterstitialAdClosed(object sender, EventArgs args)
    {
        // Clears the failure flag for the next load, then destroys the ad and restores the music.
        m_FailedToLoadInterstitial = false;

        Log.Info("OnInterstitialAdClosed", "AdManager: User closed interstitial ad, will destroy the resources now.");
        HideInterstitialAd();

        // The remove-ads popup appears only after the first closed interstitial. The seen flag is
        // saved locally and to the server.
        bool hasSeenPopup = zCurrentUser.instance.getBool("HasSeenRemoveAdPopup", false, UserDataStore.LocalAndServer);
        if (!hasSeenPopup)
        {
            CreateRemoveAdsPopup();
            zCurrentUser.instance.setBool("HasSeenRemoveAdPopup", true, UserDataStore.LocalAndServer);
            zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Closed Interstitial Ad");
        }
    }

    void CreateRemoveAdsPopup()
    {
        // The popup is queued as a two-button dialog. Its action button queues the coin store
        // popup.
        GameObject go = Singleton<leash.game.ui.UIPopupManager>.Instance.CreateAndQueuePopup(leash.game.ui.UIDialogType.SmallTwoButtonDialog);
        var dialog = go.GetComponent<ScreenDialog>();

        string title = PetsLocalization.Get("strings", "#RemoveAdsTitle");
        string msg = PetsLocalization.Get("strings", "#RemoveAdsDescription");
        var button = new ScreenDialog.ButtonOption
        {
            m_ButtonOption = "#OpenCoinStore",
            m_Action = () => Singleton<leash.game.ui.UIPopupManager>.Instance.CreateAndQueuePopup(leash.game.ui.UIDialogType.CoinStore)
        };
        dialog.SetCancelButtonActive(true);
        dialog.Init(title, msg, button);
    }

    /// <summary>
    /// Raised when the intersitial ad gets loaded
    /// </summary>
    void OnInterstitialAdLoaded(object sender, EventArgs args, InterstitialAdLocation adScreenType)
    {
        // Clears any earlier failure so that ShowInterstitialAd accepts the ad.
        m_FailedToLoadInterstitial = false;

        Log.Info("OnInterstitialAdLoaded", "AdManager: Interstitial ad loaded");
        ShowInterstitialAd(adScreenType);
    }

    /// <summary>
    /// Raised when an interstitial ad failed to load
    /// </summary>
    void OnInterstitialAdFailedToLoad(object sender, EventArgs args)
    {
        // Marks the failure, and then Hide destroys the ad, so later show calls stop at the null
        // check.
        m_FailedToLoadInterstitial = true;

        Log.Info("OnInterstitialAdFailedToLoad", "AdManager: Interstitial ad failed to load, will destroy the resources now.");
        HideInterstitialAd();
    }

    /// <summary>
    /// Shows the interstitial ad.
    /// </summary>
    /// <param name="adScreenType">Ad Screen Type.</param>
    public void ShowInterstitialAd(InterstitialAdLocation adScreenType)
    {
        Log.Info("ShowInterstitialAd", "AdManager: Showing interstitial ad for AdScreenType: {0}", adScreenType);

        // Gating is re-checked at show time because config, kill switches or the session count can
        // change while the ad loads.
        if (!isInterstitialEnabled(adScreenType))
        {
            Log.Info("ShowInterstitialAd", "AdManager: AdScreenType: {0} is disabled, won't show interstitial ad.", adScreenType);
            return;
        }

        if (m_InterstitialAd == null)
        {
            Log.Info("ShowInterstitialAd", "AdManager: Can't show interstitial ad without loading it first, please call LoadInterstitialAd first");
            return;
        }

        // Shows only an ad the SDK reports as loaded, with no failure recorded.
        if (m_FailedToLoadInterstitial || !m_InterstitialAd.IsLoaded())
        {
            Log.Info("ShowInterstitialAd", "AdManager: Intersitial failed to load, will not show it");
            return;
        }

        // Disable AUDIO 
        Assets.Pets.Scripts.IAudioManager audio = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>();
        if (audio != null)
        {
            // The mute runs through the main-thread dispatcher, since this method can be reached
            // from the SDK's loaded callback.
            Samite.DispatchToMainThread(() =>
            {
                audio.MuteMusicVolume();
            });
        }

        m_InterstitialAd.Show();
        // Each show counts toward InterstitialAdShowMaxPerSession, which isInterstitialEnabled
        // checks.
        m_NumOfInterstitialSessionViews++;
    }

    /// <summary>
    /// Hides the interstitial ad
    /// 
    /// This will also remove all the event handlers and should be called before LoadInterstitialAd or when no longer needed
    /// </summary>
    void HideInterstitialAd()
    {
        Log.Info("HideInterstitialAd", "AdManager: Hiding interstitial ad");

        // Removes the three handlers added in LoadInterstitialAd before destroying the ad, so a
        // destroyed ad cannot call back into this class.
        if (m_InterstitialAd != null)
        {
            // Remove event handler
            m_InterstitialAd.AdClosed -= OnInterstitialAdClosed;
            m_InterstitialAd.AdFailedToLoad -= OnInterstitialAdFailedToLoad;

            // The stored lambda is removed by reference. A new lambda would not match the
            // subscribed delegate.
            if (m_InterstitialAdLoadedEventDelegate != null)
                m_InterstitialAd.AdLoaded -= m_InterstitialAdLoadedEventDelegate;

            m_InterstitialAd.Destroy();
            m_InterstitialAd = null;
        }

        // Restore AUDIO if possible
        Assets.Pets.Scripts.IAudioManager audio = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>();
        if (audio != null)
        {
            // Music is restored on the main thread even when there was no ad to destroy.
            Samite.DispatchToMainThread(() =>
            {
                audio.RestoreMusicVolume();
            });
        }
    }

    public bool isInterstitialEnabled(InterstitialAdLocation adScreenType)
    {
        // The same gate is used by both load and show.
        if (!zCurrentUser.instance.IsOfAge)
        {
            return false;
        }

        int adLevel = k_DefaultAdLevel;
        // Without the AB-testing bypass, the control and internal-ads groups are excluded and the
        // Swrve Level replaces the default of 40.
        if (m_BypassABTesting == false)
        {
            AdGroup adGroup = GetSwrveAttribute<AdGroup>("AdGroup");
            if (adGroup == AdGroup.ControlGroup || adGroup == AdGroup.InternalAds)
            {
                return false;
            }

            adLevel = GetSwrveAttribute<int>("Level");
        }

        int fteDaysInterstitial = Config.getValue("InterstitialAdShowAfterDaysInstalled", k_DefaultInstalledDays);
        // Rejects when the player is below the install-day threshold, has reached the session cap,
        // or is a spender. Example: with the default cap of 5, a sixth show is refused after five.
        if ((m_NumOfInstalledDays < fteDaysInterstitial && !m_BypassInstallDays) ||
            (m_NumOfInterstitialSessionViews >= Config.getValue("InterstitialAdShowMaxPerSession", k_DefaultInterstitialSessionViews) ||
             zFriendFlixUser.isSpender()))
        {
            return false;
        }
        
        // The interstitial kill switch, player level against adLevel, and the exclusion list of
        // location enum names decide the rest.
        return (!Singleton<leash.core.killswitches.KillSwitchManager>.Instance.IsKillSwitchPresent(leash.core.config.model.KillSwitch.InterstitialAd) &&
                (leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress>().GetLastCompletedLevelIndex() + 1 >= adLevel
                && !Config.getValue("InterstitialAdExclusionList", new List<string>()).Contains(adScreenType.ToString()))
               );
    }

    #endregion
}
