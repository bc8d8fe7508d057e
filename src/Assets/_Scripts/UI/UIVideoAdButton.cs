/*
 * Shows or hides a rewarded video ad button for one ad location, and raises the request to play
 * the ad. Assigning Location runs UpdateInternal, which runs again on lives, coins, config-loaded
 * and resume events. UpdateInternal resets the daily claimed-reward counter on a new day and
 * refreshes the label. It then activates the object only if both the location's config flag and
 * the ad manager allow it. StartVideoAd logs analytics and raises ShowVideoAd.
 */
using leash.core.behaviour;
using leash.core.config;
using leash.core.logging;
using leash.core.localization.ui;
using leash.core.time;
using leash.game.localization;
using leash.game.progress;
using System;
using UnityEngine;

public class UIVideoAdButton : BaseBehaviour
{
    public GameObject m_VideoAdText;
    public VideoAdType m_VideoAdType;
    private AdLocation m_AdLocation;
    private ZEventBank m_EventBank;
    private TMPro_LocalizedLabel m_ButtonText;
    private string m_TableName = "strings";
    private string m_LivesKey = "#Get_Free_Lives!";
    private string m_CoinsKey = "#UI_FreeCoins";
    private string m_Giftkey = "#UI_FreeGift";

    private UIVideoAdButton()
        : base(LogGroups.UI, "UIVideoAdButton")
    { }

    public AdLocation Location
    {
        set
        {
            m_AdLocation = value;
            UpdateInternal();
        }
    }

    public void Awake()
    {
        if (m_VideoAdText != null)
        {
            m_ButtonText = m_VideoAdText.GetComponent<TMPro_LocalizedLabel>();
        }
    }

    public void OnEnable()
    {
        // The bank is created once and removed only in OnDestroy. Listeners therefore stay
        // registered while the button is inactive, and UpdateInternal can reactivate it.
        if (m_EventBank != null)
        {
            return;
        }
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<LivesUpdatedEvent>(OnLivesUpdated),
            ZEventBank.Listener<CoinsUpdatedEvent>(OnCoinsUpdated),
            ZEventBank.Listener<AppConfigLoadedEvent>(OnAppConfigLoadedEvent),
            ZEventBank.Listener<leash.core.lifecycle.LifeCycleChangeEvent>(OnLifeCycleChangeEvent)
        );
    }

    public void OnDestroy()
    {
        if (m_EventBank != null)
        {
            m_EventBank.RemoveAll();
        }
    }

	public void StartVideoAd()
	{
		AnalyticsService.LogCustomEvent_EA2AdInit(Enum.GetName(typeof(AdLocation), m_AdLocation));

		// For EA2, the request carries the ad manager's current reward type instead of the
		// configured type.
		if (m_VideoAdType != VideoAdType.EA2)
		  ZEventSystem.Raise(new ShowVideoAd(null, m_VideoAdType, m_AdLocation, false)); 
	    else
          ZEventSystem.Raise(new ShowVideoAd(null, zAdManager.GetVideoAdRewardType(), m_AdLocation, false)); 
	}

    private void UpdateInternal()
    {
        // A missing claim date, or one from an earlier day, sets today's claimed count back to
        // zero.
        DateTime resetDate = ZUserKeys.GetDate("EA2LastClaimRewardDate", DateTime.MinValue);
        if (resetDate != AppTime.Now.Date)
        {
            Log.Info("UpdateInternal", "resetting number of claimed rewards");
            ZUserKeys.SetInt("EA2NumClaimedRewardToday", 0);
        }

        UpdateVideoAdButtonText();

        bool canShow = true;
        // When the config key is absent, SagaMap and NoMoreLives default to shown and CoinStore,
        // RoundStart and RoundEnd to hidden. Any other location is hidden.
        switch (m_AdLocation)
        {
            case AdLocation.SagaMap:
                canShow = Config.getValue<bool>("EA2EnableLocationSagaMap", true);
                break;
            case AdLocation.NoMoreLives:
                canShow = Config.getValue<bool>("EA2EnableLocationOutOfEnergy", true);
                break;

            case AdLocation.CoinStore:
                canShow = Config.getValue<bool>("EA2EnableLocationCoinStore", false);
                break;

            case AdLocation.RoundStart:
                canShow = Config.getValue<bool>("EA2EnableLocationRoundStart", false);
                break;

            case AdLocation.RoundEnd:
                canShow = Config.getValue<bool>("EA2EnableLocationRoundEnd", false);
                break;

            default:
                canShow = false;
                break;
        }

        if (zAdManager.instance != null)
        {
            // With no ad manager instance, only the config flag decides.
            canShow = canShow && zAdManager.instance.CanShowVideoAd();
        }

        Log.Info("UpdateInternal", "canShow: {0}, location: {1}", canShow, m_AdLocation.ToString());
        gameObject.SetActive(canShow);
    }

    private void UpdateVideoAdButtonText()
    {
        if (m_ButtonText != null)
        {

            // Replaces the configured type with the manager's reward type, which StartVideoAd
            // later reads. This happens only when a label exists.
            m_VideoAdType = zAdManager.GetVideoAdRewardType();

            if (m_VideoAdType == VideoAdType.Energy)
            {
                m_ButtonText.LocalizedString = PetsLocalization.CreateLocString(m_TableName, m_LivesKey);
            }
            if (m_VideoAdType == VideoAdType.Coin)
            {
                m_ButtonText.LocalizedString = PetsLocalization.CreateLocString(m_TableName, m_CoinsKey);
            }
            // Reward types other than these three leave the label text unchanged.
            if (m_VideoAdType == VideoAdType.TileDrop)
            {
                m_ButtonText.LocalizedString = PetsLocalization.CreateLocString(m_TableName,m_Giftkey);
            }
        }
    }

    private void OnLifeCycleChangeEvent(leash.core.lifecycle.LifeCycleChangeEvent e)
    {
        if (e.SessionState == leash.core.lifecycle.LifeCycleChangeEvent.State.RESUME)
        {
            UpdateInternal();
        }
    }

    private void OnAppConfigLoadedEvent(AppConfigLoadedEvent e)
    {
        UpdateInternal();
    }

    private void OnLivesUpdated(LivesUpdatedEvent e)
    {
        UpdateInternal();
    }

    private void OnCoinsUpdated(CoinsUpdatedEvent e)
    {
        UpdateInternal();
    }

}
