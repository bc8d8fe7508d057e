/*
 * Drives the dialog shown at a chapter's gate, which shows progress toward opening the gate or,
 * once it is passed, offers to move on. Setup takes a level index, finds that level's chapter,
 * starts its gate timer while the gate is closed, and picks the locked or unlocked view. While
 * locked, Update polls the price of the coin product whose code ProductCode builds from remaining
 * hours and completed challenges, and shows any discount against BaseProductCode. OnEnable and
 * OnDisable pair the unlock-event listener and the banner ad. Buttons route to quest start, gate
 * purchase, reminders and a Facebook connect prompt, and most close paths go through OnClosePopup.
 */
using UnityEngine;
using leash.game.ui;
using leash.game.progress;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game.localization;
using System;
using leash.game.analytics;

public class ViralGatePopup : UILeashDialog
{
    public static int m_CancelCount = 0;
    /// <summary>
    /// Starts as an empty delegate so crCostToBypass can invoke it every second without checking
    /// for null.
    /// </summary>
    private System.Action m_Action = delegate () { };

    public GameObject m_IncompleteRoot;
    public GameObject m_CompletedRoot;
    public GameObject m_CostToBypass;
    public GameObject m_Timer;
    public GameObject m_PercentOffSticker;
    public GameObject m_RemindMeObject;
    public GameObject m_Checkmark;
    public GameObject m_BypassButton;
    /// <summary>
    /// Localization keys passed to PetsLocalization.CreateLocString for the title. SetLocked
    /// chooses between the two, and SetupTimerExpired uses the unlocked one.
    /// </summary>
    public string m_LockedTitle = string.Empty;
    public string m_UnlockedTitle = string.Empty;

    public TMPro_LocalizedLabel m_QuestProgressText;
    public TMPro_LocalizedLabel m_TitleText;

    /// <summary>
    /// Last coin cost written to the labels. It starts at 0, so the first nonzero cost seen by
    /// Update fills the labels; after that, labels are redrawn only when the price changes.
    /// </summary>
    private int m_LastCost = 0;

    /// <summary>
    /// Holds the unlock-event listener made in OnEnable. OnDisable removes it so a hidden dialog
    /// stops reacting.
    /// </summary>
    private ZEventBank m_EventBank;

    private int m_LevelIndex;
    /// <summary>
    /// Set by Setup and compared in OnUnlockLevelsEvent, so Setup has to run before an unlock event
    /// can arrive.
    /// </summary>
    private ChapterRuntime m_ChapterRuntime;

    /// <summary>
    /// True while the gate is closed. Update polls prices only in this state and clears it once no
    /// active gate chapter remains.
    /// </summary>
    private bool m_IsLocked;

    /// <summary>
    /// Rounds an hour count up to a price tier: above 48 gives 72, above 36 gives 48, above 24
    /// gives 36, above 16 gives 24, above 8 gives 16, and anything else gives 8. For example, 30
    /// gives 36 and exactly 48 gives 48. Zero or negative gives 8, and anything over 72 still gives
    /// 72.
    /// </summary>
    private int GetLockHours(int nHours)
    {
        if (nHours > 48)
        {
            return 72;
        }
        if (nHours > 36)
        {
            return 48;
        }
        if (nHours > 24)
        {
            return 36;
        }
        if (nHours > 16)
        {
            return 24;
        }
        if (nHours > 8)
        {
            return 16;
        }
        return 8;
    }
    /// <summary>
    /// Builds the undiscounted product code from the chapter's configured unlock duration, ignoring
    /// time left and progress. A duration of 40 hours gives progressionmap_48_0. It reads the
    /// selected level's chapter, not the active gate chapter.
    /// </summary>
    private string BaseProductCode()
    {
        var gameManager = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>();
        var levelRuntime = gameManager.SelectedLevelRuntime;
        int nOrigUnlockDuration = levelRuntime.ContainingChapter.Tuning.ViralGateUnlockDuration;
        var s = new System.Text.StringBuilder();
        s.Append("progressionmap_");
        s.Append(GetLockHours(nOrigUnlockDuration));
        s.Append("_0");
        return s.ToString();
    }
    /// <summary>
    /// Builds the code for the current price. The hours part is the time left until the active gate
    /// chapter's completion time, rounded up to whole hours and then to a tier. With at least one
    /// challenge done, the total count and the done count are appended: 20 hours left with 1 of 3
    /// done gives progressionmap_24_3_1, while none done gives progressionmap_24_0.
    /// </summary>
    private string ProductCode()
    {
        var gameManager = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>();
        var levelRuntime = gameManager.SelectedLevelRuntime;

        var playerProgress = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress>();
        // Needs an active gate chapter; Update confirms one exists before calling this.
        var chapterRuntime = playerProgress.GetCurrentActiveViralGateChapter();

        string strProduct = "progressionmap";
        // A completion time already past gives a difference of zero or less, which GetLockHours
        // maps to the 8-hour tier.
        int nHours = GetLockHours(Mathf.CeilToInt((float)chapterRuntime.GateCompletionTime.Subtract(leash.core.time.AppTime.Now).TotalHours));
        strProduct += "_" + nHours;

        int nComplete = chapterRuntime.GetCompletedChallengeLevelsCount();
        if (nComplete > 0)
        {
            strProduct += "_" + chapterRuntime.ChallengeLevels.Count;
        }

        // This check uses the selected level's chapter, while the counts above come from the
        // active gate chapter. When it passes, the whole code is replaced by the base code.
        if (levelRuntime.ContainingChapter.HasCompletedAllChallengeLevels())
        {
            strProduct = BaseProductCode();
        }
        else
        {
            strProduct += "_" + nComplete.ToString();
        }

        return strProduct;
    }

    void OnEnable()
    {
        // If we have logged into Facebook, set the flag indicating that the 
        // login is due to incentivization.
        leash.core.facebook.IFacebookManager oFacebookManager =
            leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.core.facebook.IFacebookManager>();

        if (oFacebookManager.IsLoggedIn)
        {
            LinkSocialAccount.m_IsQuestIncentivizedLogin = true;
        }

        // Listens for unlocks only while the dialog is enabled; OnDisable removes the listener.
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<UnlockLevelsEvent>(OnUnlockLevelsEvent));

        // The checkmark shows only when the stored reminder choice is on and notifications are
        // enabled both in the game and by the operating system. Setup later sets it from the
        // stored choice alone when opened on the map.
        bool bEnabledAtSystemLevel = UINotificationReminder.HasEnabledNotifications() && ZPushNotifications.EnabledAtSystemLevel();

        UIGlobal.setActiveSafe(m_Checkmark,
            ZUserKeys.GetBool(UserGameKeys.LocalKeys.EnableLocalNotifications_NextQuest, false) && bEnabledAtSystemLevel);

        // Paired with HideBannerAd in OnDisable, so the banner lives exactly as long as the dialog
        // is enabled.
        zAdManager.instance.ShowBannerAd(BannerAdLocation.GATE_DIALOG);
    }
    void OnDisable()
    {
        m_EventBank.RemoveAll();

        zAdManager.instance.HideBannerAd();
    }

    /// <summary>
    /// Runs every frame but rewrites labels only when the cost changes. The discount is the
    /// truncated percentage below the base price: a base of 100 and a cost of 75 shows -25%. When
    /// the two costs match, the sticker is hidden.
    /// </summary>
    void Update()
    {
        if (m_IsLocked)
        {
            var playerProgress = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress>();
            var chapterRuntime = playerProgress.GetCurrentActiveViralGateChapter();

            if (chapterRuntime != null)
            {
                int cost = CoinPurchaseProducts.instance.getProduct(ProductCode()).Cost;
                if (cost != m_LastCost)
                {
                    int basecost = CoinPurchaseProducts.instance.getProduct(BaseProductCode()).Cost;
                    if (cost != basecost)
                    {
                        m_PercentOffSticker.SetActive(true);
                        m_PercentOffSticker.GetComponentInChildren<TMPro_LocalizedLabel>().LocalizedString = PetsLocalization.CreateLocString("strings", "#String_Parameter", "-" + (int)((float)(basecost - cost) / (float)basecost * 100.0f) + "%");
                    }
                    else
                    {
                        m_PercentOffSticker.SetActive(false);
                    }

                    m_CostToBypass.GetComponent<TMPro_LocalizedLabel>().LocalizedString = PetsLocalization.CreateLocString("strings", "#String_Parameter", cost);
                    m_LastCost = cost;
                }
            }
            else
            {
                // With no active gate chapter left, polling stops; the views themselves are not
                // switched here.
                m_IsLocked = false;
            }
        }
    }
    
    /// <summary>
    /// Records the level and its chapter, then builds the view. It must run before unlock events
    /// arrive, because OnUnlockLevelsEvent reads the chapter set here.
    /// </summary>
    public void Setup(int levelIndex)
    {
        m_LevelIndex = levelIndex;

        var gameManager = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>();
        IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
        LevelRuntime pLevelRuntime = playerProgress.GetLevelFromOverallIndex(levelIndex, true);
        m_ChapterRuntime = pLevelRuntime.ContainingChapter;

        m_IsLocked = !m_ChapterRuntime.GatePassed;

        if (m_IsLocked)
        {
            m_ChapterRuntime.StartGateTimerIfNeeded();

            // Reminders are offered only on the map, and the control is hidden inside a puzzle.
            // Other game states leave it as it was.
            if (gameManager.gameState == leash.game.state.eStates.map)
            {
                m_RemindMeObject.SetActive(true);

                bool bEnabledLocalNotifications = ZUserKeys.GetBool(UserGameKeys.LocalKeys.EnableLocalNotifications_NextQuest, false);

                UIGlobal.setActiveSafe(m_Checkmark, bEnabledLocalNotifications);
            }
            else if (gameManager.gameState == leash.game.state.eStates.puzzle)
            {
                m_RemindMeObject.SetActive(false);
            }

            if (m_QuestProgressText != null)
            {
                // Shows progress as completed over total, for example 1/3.
                m_QuestProgressText.text = m_ChapterRuntime.GetCompletedChallengeLevelsCount().ToString() + "/" + m_ChapterRuntime.ChallengeLevels.Count.ToString();
            }
        }

        SetLocked(m_IsLocked);
    }

    /// <summary>
    /// Ignores presses while more than one finger touches the screen. Inside a puzzle it returns to
    /// the map with the next-round screen requested. On the map it starts a quest and marks that a
    /// video ad should play. Either way the popup then closes.
    /// </summary>
    public void StartNextQuest()
    {
        if (Input.touchCount > 1)
        {
            return;
        }
        var gameManager = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>();

        if (gameManager.gameState == leash.game.state.eStates.puzzle)
        {
            var uiGlobal = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.ui.IUIGlobal>();
            uiGlobal.PostRoundMapBehavior = SagaMap.PostRoundMapBehavior.OpenNextRoundScreen;

            Puzzle.get.returnToMap();
        }
        else
        {
            UIManager.Get.TryQuest(-1);

            ZUserKeys.SetBool(UserGameKeys.LocalKeys.ShouldPlayVideoAdForChallenge, true);
        }
        OnClosePopup();
    }

    /// <summary>
    /// On the map it closes through CloseDialog rather than OnClosePopup, so it clears the
    /// incentivized-login flag itself, then pans to the level after the one given to Setup. Without
    /// a map, it leaves a running puzzle for the map and closes through OnClosePopup.
    /// </summary>
    public void GoToNextChapter()
    {
        SagaMap map = SagaMap.Get;
        if (map != null)
        {
            LinkSocialAccount.m_IsQuestIncentivizedLogin = false;
            CloseDialog();
            map.SlideCameraToPosition(map.GetLevelPosition(m_LevelIndex + 1));
        }
        else
        {
            var gameManager = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>();
            if (gameManager.gameState == leash.game.state.eStates.puzzle)
            {
                var uiGlobal = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.ui.IUIGlobal>();
                uiGlobal.PostRoundMapBehavior = SagaMap.PostRoundMapBehavior.OpenNextRoundScreen;
                Puzzle.get.returnToMap();
            }
            OnClosePopup();
        }
    }

    /// <summary>
    /// Exactly one of the two roots ends up active, and the title key matches the chosen view.
    /// </summary>
    private void SetLocked(bool isLocked)
    {
        UIGlobal.setActiveSafe(m_IncompleteRoot, isLocked);
        UIGlobal.setActiveSafe(m_CompletedRoot, !isLocked);

        m_TitleText.LocalizedString = PetsLocalization.CreateLocString("strings", isLocked ? m_LockedTitle : m_UnlockedTitle);
    }

    /// <summary>
    /// Three outcomes. If notifications were never enabled in the game, the push prompt shows. If
    /// they are enabled in the game but blocked by the operating system, a dialog asks to turn them
    /// on. If both are enabled, a confirmation dialog shows.
    /// </summary>
    public void TryActivateProgressionNotifications()
    {
        if (!UINotificationReminder.HasEnabledNotifications())
        {
            // Show the popup for the first time
            UIManager.Get.ShowPushNotificationPrompt(UINotificationReminder.NotificationReason.ViralGate, true, false, null);
        }
        else if (!ZPushNotifications.EnabledAtSystemLevel())
        {
            // Notifications are disabled at the system level,
            // tell them to enable push notifications
            GameObject confirmationPopup = Singleton<UIPopupManager>.Instance.CreateHighPriorityPopup(UIDialogType.SmallTwoButtonDialog);
            ScreenDialog dialogConfirm = confirmationPopup.GetComponent<ScreenDialog>() as ScreenDialog;

            string dialogTitle = PetsLocalization.Get("strings", "#OSNotificationsDiabled_Title");

            var dialogMessage = PetsLocalization.Get("strings", "#OSNotificationsDiabled_Message").ToString();

            ScreenDialog.ButtonOption ok = new ScreenDialog.ButtonOption();
            ok.m_ButtonOption = "#OSNotificationsDiabled_Button";

            dialogConfirm.Init(dialogTitle, dialogMessage, ok);
        }
        else
        {
            GameObject confirmationPopup = Singleton<UIPopupManager>.Instance.CreateHighPriorityPopup(UIDialogType.SmallTwoButtonDialog);
            ScreenDialog dialogConfirm = confirmationPopup.GetComponent<ScreenDialog>() as ScreenDialog;

            string dialogTitle = PetsLocalization.Get("strings", "#MapProgressionNotificationsEnabled_Title");
            string dialogMessage = PetsLocalization.Get("strings", "#MapProgressionNotificationsEnabled_Message");

            ScreenDialog.ButtonOption ok = new ScreenDialog.ButtonOption();
            ok.m_ButtonOption = "#MapProgressionNotificationsEnabled_Button";

            dialogConfirm.Init(dialogTitle, dialogMessage, ok);
        }
    }

    /// <summary>
    /// Toggles the stored NextQuest reminder choice. Turning it on while in-game notifications are
    /// off goes through the push prompt, whose callback stores true and redraws the checkmark.
    /// Until that callback runs, the last line leaves the checkmark off because nothing was stored
    /// yet. Turning it on with notifications already enabled, or turning it off, stores the value
    /// at once.
    /// </summary>
    public void RemindMeClicked()
    {
        // The visible checkmark, not the stored key, decides which way the toggle goes.
        bool bCurrentCheckMarkEnabled = m_Checkmark.activeSelf;
        bool bNotificationsEnabled = UINotificationReminder.HasEnabledNotifications();

        if (!bCurrentCheckMarkEnabled)
        {
            if (!bNotificationsEnabled)
            {
                UIManager.Get.ShowPushNotificationPrompt(UINotificationReminder.NotificationReason.ViralGate, true, true, () =>
                {
                    ZUserKeys.SetBool(UserGameKeys.LocalKeys.EnableLocalNotifications_NextQuest, true);
                    UIGlobal.setActiveSafe(m_Checkmark, ZUserKeys.GetBool(UserGameKeys.LocalKeys.EnableLocalNotifications_NextQuest, false));
                });
            }
            else
            {
                ZUserKeys.SetBool(UserGameKeys.LocalKeys.EnableLocalNotifications_NextQuest, true);
            }
        }
        else
        {
            ZUserKeys.SetBool(UserGameKeys.LocalKeys.EnableLocalNotifications_NextQuest, false);
        }

        UIGlobal.setActiveSafe(m_Checkmark, ZUserKeys.GetBool(UserGameKeys.LocalKeys.EnableLocalNotifications_NextQuest, false));
    }

    /// <summary>
    /// Does nothing when already logged in or when the network is unreachable. Otherwise it queues
    /// a yes/no dialog: both answers are logged, and yes starts a login from the connect prompt.
    /// </summary>
    public void FacebookClicked()
    {
        leash.core.facebook.IFacebookManager facebookManager =
            leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.core.facebook.IFacebookManager>();

        //Give them the option to connect facebook
        if (!facebookManager.IsLoggedIn && Application.internetReachability != NetworkReachability.NotReachable)
        {
            GameObject confirmationPopup = Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.SmallTwoButtonDialog);
            ScreenDialog dialogConfirm = confirmationPopup.GetComponent<ScreenDialog>() as ScreenDialog;

            string dialogTitle = "#MapProgressionNotificationsFacebookLogin_Title";
            string dialogMessage = "#MapProgressionNotificationsFacebookLogin_Message";

            var yes = new ScreenDialog.ButtonOption();
            yes.m_ButtonOption = "#MapProgressionNotificationsFacebookLogin_Yes";
            yes.m_Action = () =>
            {
                SendFBTelemetry(FB_PromptResponse.Yes);
                leash.game.facebook.FacebookUtil.Login(leash.game.facebook.LoginLocation.ConnectPrompt);
            };

            var no = new ScreenDialog.ButtonOption();
            no.m_ButtonOption = "#MapProgressionNotificationsFacebookLogin_No";
            no.m_Action = () =>
            {
                SendFBTelemetry(FB_PromptResponse.No);
            };

            dialogConfirm.Init(dialogTitle, dialogMessage, yes, no);
        }
    }


    private enum FB_PromptResponse
    {
        Yes,
        No
    }

    /// <summary>
    /// Sends the enum member name, so the logged value is the text Yes or No.
    /// </summary>
    private void SendFBTelemetry(FB_PromptResponse accepted)
    {
        AnalyticsService.LogEvent_UI_Interaction("In-Game Dialog", "Facebook connect prompt", accepted.ToString());
    }

    /// <summary>
    /// Switches to the unlocked view once unlocking reaches any chapter after this dialog's
    /// chapter. An unlock of this chapter or an earlier one leaves the view alone.
    /// </summary>
    private void OnUnlockLevelsEvent(UnlockLevelsEvent e)
    {
        leash.game.progress.IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
        leash.game.progress.ChapterRuntime furthestUnlocked = playerProgress.GetFurthestUnlockedChapter();
        if (furthestUnlocked.ChapterIndex > m_ChapterRuntime.ChapterIndex)
        {
            SetupTimerExpired();
        }
    }

    /// <summary>
    /// Invokes m_Action once a second and never finishes on its own. It stops only when stopped
    /// explicitly or when its GameObject is deactivated or destroyed.
    /// </summary>
    System.Collections.IEnumerator crCostToBypass()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);
            m_Action();
        }
    }

    private static System.Action alo;
    /// <summary>
    /// Ignores multi-touch presses, then buys the product named by the current price code. The
    /// charge therefore follows the same hours and progress that Update shows on the label.
    /// </summary>
    public void BuyViralGatePass()
    {
        if (Input.touchCount > 1)
        {
            return;
        }
        CoinPurchaseProducts.instance.tryPurchaseProduct(ProductCode(), ViralGatePurchaseCallback);
    }
    /// <summary>
    /// Only a successful purchase closes the dialog, leaving a puzzle for the map first; any other
    /// result leaves it open.
    /// </summary>
    void ViralGatePurchaseCallback(CPurchaseResult oPurchaseResult)
    {
        if (oPurchaseResult.m_oPurchaseResult == CoinPurchaseProducts.PurchaseResult.Success)
        {
            CancelDialog();
            OnClosePopup();
        }
    }

    /// <summary>
    /// Overrides the base cancel so that cancelling inside a puzzle first returns to the map.
    /// </summary>
    override public void CancelDialog()
    {
        var gameManager = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.IGameManager>();
        if (gameManager.gameState == leash.game.state.eStates.puzzle)
        {
            Puzzle.get.returnToMap();
        }
        OnClosePopup();
    }

    /// <summary>
    /// Clears the incentivized-login flag that OnEnable may have set, then raises
    /// RequestShowForPopupDestroy. While a Puzzle instance exists, it plays the cancel sound and
    /// removes every popup without animation, not just this one. Otherwise it closes through the
    /// base dialog's cancel.
    /// </summary>
    public void OnClosePopup()
    {
        LinkSocialAccount.m_IsQuestIncentivizedLogin = false;
        ZEventSystem.Raise(new RequestShowForPopupDestroy());

        if (Puzzle.get != null)
        {
            PlaySFX(m_CancelSFX);
            Singleton<UIPopupManager>.Instance.DestroyAllPopupsWithoutAnimation();
        }
        else
        {
            base.CancelDialog();
        }
    }

    /// <summary>
    /// Gives the same visible result as SetLocked(false), but calls SetActive directly and leaves
    /// m_IsLocked unchanged.
    /// </summary>
    void SetupTimerExpired()
    {
        m_IncompleteRoot.SetActive(false);
        m_CompletedRoot.SetActive(true);

        m_TitleText.LocalizedString = PetsLocalization.CreateLocString("strings", m_UnlockedTitle);
    }
}
