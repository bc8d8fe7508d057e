/*
 * Out-of-lives popup offering a coin refill, a request to friends, and Facebook connect.
 * UpdateObjects decides which buttons show and runs at Start, when lives change, when Facebook
 * login changes, and after a failed purchase. OnEnable and OnDisable pair the lives listener, the
 * login handler and the banner ad. BuyRefill records the life count before purchasing so the
 * success callback can show the lives gained.
 */
using UnityEngine;

using leash.core.facebook;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game.ui;
using leash.game.progress;
using leash.game.state;
using leash.game.facebook;
using leash.core.config;
using leash.core.killswitches;
using leash.core.config.model;
using leash.core.logging;
using Assets.Pets.Scripts;
using leash.core.MVB;
using leash.game;
using leash.game.facebook.messageTypes;
using equip;
using leash.core.localization;
using leash.game.localization;


public class UINoMoreLivesPopupNew : UILeashDialog
{
    [SerializeField]
    private UITimer m_HeartTimer;
    [SerializeField]
    private TMPro_LocalizedLabel m_GetLivesTitle;
    [SerializeField]
    private GameObject m_RefillButton;
    [SerializeField]
    private UICooldownButtonController m_AskFriendsButton;
    [SerializeField]
    private GameObject m_FacebookConnectButton;

    /// <summary>
    /// Lives held when the refill purchase began. The success callback subtracts it from the new
    /// count.
    /// </summary>
    private int m_PrePurchaseLifeCount;

    [SerializeField]
    private string m_GetLivesText = string.Empty;

    public void BuyRefill()
    {
        IPlayerLives playerLives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
        // Recorded before the purchase starts so the callback can measure the difference.
        m_PrePurchaseLifeCount = playerLives.lives;

        CoinPurchaseProducts.instance.tryPurchaseProduct("refilllives", iapCallback);
    }

    public void AskFriends()
    {
        ZEventSystem.Raise(new UIMessageEvent("ask friends for life"));
    }
    
    public void OnCancelClicked()
    {
        // handle retrying current level
        Puzzle puzzle = Puzzle.@get;
        // The current puzzle, if any, is told before the dialog closes and the billboard event is
        // raised.
        if (puzzle != null)
        {
            puzzle.OnNoMoreLivesPopupNewOnCancelClicked();
        }

        CancelDialog();

        ZEventSystem.Raise(new DisplayBillboardEvent("out_of_lives"));
    }

    public void OnFacebookConnectButtonClicked()
    {
        FacebookUtil.Login(LoginLocation.OutOfEnergyDialog);
    }

    void Start()
    {
        IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
        eStates currentState = gameManager.gameState;
        // The store visit is logged under the current game state's name.
        AnalyticsService.LogEvent_StoreVisit(currentState.ToString(), "NoMoreLivesPopup");

        UpdateObjects();
    }
    
    void OnEnable()
    {
        IFacebookManager facebookManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
        facebookManager.LoggedInStatusChanged += OnFacebookLogInStatusChanged;
        ZEventSystem.AddListener<LivesUpdatedEvent>(OnLivesUpdatedEvent);

        IPlayerLives playerLives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
        // A player who is not out of lives gets the OUT_OF_ENERGY_DIALOG banner, and one who is
        // out gets ENERGY_DIALOG.
        if (!playerLives.outOfLives)
            zAdManager.instance.ShowBannerAd(BannerAdLocation.OUT_OF_ENERGY_DIALOG);
        else
            zAdManager.instance.ShowBannerAd(BannerAdLocation.ENERGY_DIALOG);
    }

    void OnDisable()
    {
        // Undoes each subscription made in OnEnable and hides the banner.
        ZEventSystem.RemoveListener<LivesUpdatedEvent>(OnLivesUpdatedEvent);
        IFacebookManager facebookManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
        facebookManager.LoggedInStatusChanged -= OnFacebookLogInStatusChanged;
        zAdManager.instance.HideBannerAd();
    }

    void OnLivesUpdatedEvent(LivesUpdatedEvent e)
    {
        UpdateObjects();
    }

    private void UpdateObjects()
    {
        IPlayerLives playerLives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
        bool maxLives = playerLives.maxed;
        bool isLoggedInToFacebook = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().IsLoggedIn;

        if (m_GetLivesTitle != null)
        {
            // The title is rebuilt on every update from m_GetLivesText.
            m_GetLivesTitle.LocalizedString = PetsLocalization.CreateLocString("strings", m_GetLivesText);
        }

        // Connect shows only when not logged in, of age, and with no Facebook kill switch.
        UIGlobal.setActiveSafe(m_FacebookConnectButton, 
            !isLoggedInToFacebook
            && zCurrentUser.instance.IsOfAge
            && !Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent(KillSwitch.FACEBOOK));

        // Refill is hidden once lives are at maximum.
        UIGlobal.setActiveSafe(m_RefillButton, !maxLives);
        if (m_AskFriendsButton != null)
        {
            // Asking friends is set up with a cooldown only when logged in. Otherwise its buttons
            // are deactivated.
            if (isLoggedInToFacebook)
            {
                SetupAskFriendsButton();
            }
            else
            {
                m_AskFriendsButton.DeactivateButtons();
            }
        }
    }

    private void OnFacebookLogInStatusChanged(bool isLoggedIn)
    {
        UpdateObjects();
    }

    void iapCallback(CPurchaseResult result)
    {
        if (result.m_oPurchaseResult == CoinPurchaseProducts.PurchaseResult.Success)
        {
            // need to play doober for both refill live products
            IPlayerLives playerLives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
            IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
            // The count is the lives gained: 0 before and 5 after launches a doober of 5.
            UIDoober doober = uiGlobal.CreateDoober(zFriendFlixUser.GiftTypes.life, playerLives.lives - m_PrePurchaseLifeCount);     // focus on life doober
            if (doober != null)
            {
                doober.Launch(DooberBehavior.Single); 
            }
            // Success closes the popup. Any other result keeps it open and refreshes the buttons.
            CancelDialog();
        }
        else
        {
            UpdateObjects();
        }
    }

    private void SetupAskFriendsButton()
    {
        // The cooldown is keyed on the last request date, with 24 hours passed as the fallback for
        // the config value.
        m_AskFriendsButton.Setup("LastFBEnergyRequestDate", Config.getValue("FBEnergyRequestCooldownHrs", 24));
    }
}
