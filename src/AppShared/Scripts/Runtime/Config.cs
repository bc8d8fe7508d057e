/*
 * Gathers the string keys under which the game's tunable settings are looked up, and provides one
 * generic lookup that forwards a key and a default to the config manager held in the GameSystems
 * subsystem container. Callers pass a constant from Keys, or a key built from one of the format
 * constants, together with a default whose type fixes the result type. The class keeps no state of
 * its own, so each result reflects whatever the config manager returns at the moment of the call.
 * ConfigSwitch in this document is one such caller, and it reads each of its keys as a bool.
 */
using com.ea.pets.model;
using UnityEngine;
using leash.core.subsystems;
using leash.core.config;

/// <summary>
/// Because the class is static, it needs no instance or initialization step, so any code
/// (ConfigSwitch.Awake, for example) can call getValue directly, and the default covers the case
/// where no config manager is returned.
/// </summary>
public static class Config
{
    /// <summary>
    /// Keys holds only const strings. C# compiles const values into the code that references them,
    /// so code built against an old literal keeps sending that literal until it is rebuilt. The
    /// text on the right of each line, not the identifier, is what reaches the config manager:
    /// renaming an identifier is harmless, but editing a literal changes which entry is read.
    /// </summary>
    public struct Keys
    {
        /// <summary>
        /// Each literal is passed on unchanged, with no prefix, grouping or case change added here,
        /// so any matching against the config source happens on exactly this text.
        /// </summary>
        public const string HelpFriends = "HelpFriends";
        public const string AppRequestLife = "AppRequestLife";
        /// <summary>
        /// Words such as Hours, Minutes, Level or Frequency are only part of the key text, and
        /// getValue converts nothing. The returned number is read in whatever unit the calling code
        /// assumes, and any default passed with it must use that same unit.
        /// </summary>
        public const string HoursBetweenGiftingCooldown = "HoursBetweenGiftingCooldown";
        public const string MaxLocalFriends = "MaxLocalFriends";
        public const string SyncFrequency = "SyncFrequency";
        public const string IncentivizedLoginIndex = "IncentivizedLoginIndex";
        public const string IncentivizedLoginFrequency = "IncentivizedLoginFrequency";
        public const string MaxHeadTextureDimension = "MaxHeadTextureDimension";
        public const string LocalFriendReminderLevel = "LocalFriendReminderLevel";
        public const string LocalFriendReminderFrequency = "LocalFriendReminderFrequency";
        public const string IncentivizedLocalFriendGiftQuantity = "IncentivizedLocalFriendGiftQuantity";
        public const string MaxLocalFriendsGiftQuantity = "MaxLocalFriendsGiftQuantity";
        public const string WWWIconTimeout = "WWWIconTimeout";
        public const string ForceAddFriendFlow = "ForceAddFriendFlow";
        public const string PerformReceiptValidation = "PerformReceiptValidation";
        /// <summary>
        /// Each receipt-validation key is a separate lookup, and getValue forwards only the one key
        /// it is given. A platform-specific entry is therefore not derived from
        /// PerformReceiptValidation here, and any combining of these flags happens in the calling
        /// code.
        /// </summary>
        public const string PerformGooglePlayReceiptValidation = "PerformGooglePlayReceiptValidation";
        public const string PerformAmazonReceiptValidation = "PerformAmazonReceiptValidation";
        public const string ValidateReceiptsOnIDMismatch = "ValidateReceiptsOnIDMismatch";
        public const string ValidateReceiptsOnWebserviceFailure = "ValidateReceiptsOnWebserviceFailure";
        public const string FinishPendingAppStoreTransactionOnWebserviceFailure = "FinishPendingAppStoreTransactionOnWebserviceFailure";

        public const string ReviewWaitInHours = "ReviewWaitInHours";
		public const string MinPromptForReviewLevel = "MinPromptForReviewLevel";

        public const string StartingCoinCount = "StartingCoinCount";
        public const string LocalFriendFTUELevel = "LocalFriendFTUELevel";
        public const string CompleteFTUELevel = "CompleteFTUELevel";
        public const string PowerupBasketFailCount = "PowerupBasketFailCount";
        public const string PowerupBasketHoursBetween = "PowerupBasketHoursBetween";
        public const string AdFrequency = "AdFrequency";
        public const string FirstAdLevel = "FirstAdLevel";

        public const string VideoAdsAndroidOnly = "VideoAdsAndroidOnly";

        public const string CanWatchVideoForLives = "CanWatchVideoForLives";

        public const string MinLevelForChefShopPopup = "MinLevelForChefShopPopup";

        public const string LevelSetExperiment = "LevelSetExperiment";

        public const string SkipPhotoOption = "SkipPhotoOption";

        public const string AndroidLowMemory = "AndroidLowMemory";
        public const string AndroidLowResolution = "AndroidLowResolution";

        /// <summary>
        /// The identifier says Life but the literal says Lives, so lookups use
        /// "WatchVideoForLivesTime" and a search of the config source for the identifier text will
        /// not match it.
        /// </summary>
        public const string WatchVideoForLifeTime = "WatchVideoForLivesTime";
        public const string AddLifeMinutes = "AddLifeMinutes";
        public const string QuestWaitHours = "QuestWaitHours";
        public const string TimedLevelWaitHours = "TimedLevelWaitHours";

        public const string BaseLives = "BaseLives";

        public const string StarterPackMinLevel = "StarterPackMinLevel";
        public const string StarterPackTimeHours = "StarterPackTimeHours";
        public const string StarterPackMaxChapter = "StarterPackMaxChapter";

        public const string OutfitBonusTimeHours = "OutfitBonusTimeHours";

        public const string SendLivesFrequencyHours = "SendLivesFrequencyHours";
        public const string AskForLivesFrequencyHours = "AskForLivesFrequencyHours";

        public const string DailyReturnBonusTimeHours = "DailyReturnBonusTimeHours";
        public const string ShareIncentiveOfferTimeHours = "ShareIncentiveOfferTimeHours";

        public const string DailyReturnBonusMinLevel = "DailyReturnBonusMinLevel";
        public const string ScratcherDailyReturnBonusMinLevel = "ScratcherDailyReturnBonusMinLevel";

        public const string ConfigUpdateIntervalMinutes = "ConfigUpdateIntervalMinutes";

        public const string ConfigMinTimeBetweenParseCloudSaves = "ConfigMinTimeBetweenParseCloudSaves";

        public const string TimeShiftingAccounting = "TimeShiftingAccounting";

        /// <summary>
        /// Each of these is its own entry. Since getValue returns the type the caller's default
        /// dictates, every reader of one key needs to pass a default of the same type to get
        /// consistent results.
        /// </summary>
        public const string AdProviderOnMap = "AdProviderOnMap";
        public const string AdProviderOutOfLivesNoPurchase = "AdProviderOutOfLivesNoPurchase";
        public const string AdProviderViralGate = "AdProviderViralGate";

        public const string OutOfLivesSimple = "OutOfLivesSimple";

        public const string OutOfLivesSimplePeriodicUpsellInvertFirst = "OutOfLivesSimplePeriodicUpsellInvertFirst";
        public const string OutOfLivesSimplePeriodicUpsellMinHoursWait = "OutOfLivesSimplePeriodicUpsellMinHoursWait";
        public const string OutOfLivesSimplePeriodicUpsellAttemptRate = "OutOfLivesSimplePeriodicUpsellAttemptRate";
		
		public const string IntermittentShareLevelCompletionAmount = "IntermittentShareLevelCompletionAmount";
		public const string IntermittentShareLevelCompletionHours = "IntermittentShareLevelCompletionHours";


        public const string TurnOffAdsPopupFirstSurfaceAdCount = "TurnOffAdsPopupFirstSurfaceAdCount";
        public const string TurnOffAdsPopupFrequencyHours = "TurnOffAdsPopupFrequencyHours";
        public const string TurnOffAdsPopupFrequencyLevels = "TurnOffAdsPopupFrequencyLevels";

        public const string ShowShareWithInviteCopy = "ShowShareWithInviteCopy";
        public const string NotificationsBlocked = "NotificationsBlocked";

        public const string ScreenshotTargetWidth = "ScreenshotTargetWidth";
        public const string ScreenshotScaleUpIfUnderTarget = "ScreenshotScaleUpIfUnderTarget";

        public const string OutOfMovesEncourageAnimEnabledNone = "OutOfMovesEncourageAnimEnabledNone";
        public const string OutOfMovesEncourageAnimEnabledSad = "OutOfMovesEncourageAnimEnabledSad";
        public const string OutOfMovesEncourageAnimEnabledEnergetic = "OutOfMovesEncourageAnimEnabledEnergetic";
        public const string OutOfMovesEncourageAnimEnabledUrge = "OutOfMovesEncourageAnimEnabledUrge";
        public const string OutOfMovesForceCharacterType = "OutOfMovesForceCharacterType";
        public const string OutOfMovesCloseButtonOnly = "OutOfMovesCloseButtonOnly";
        public const string OutOfMovesVerbose = "OutOfMovesVerbose";

	    public const string OutOfMovesScoreCloseThreshold = "OutOfMovesScoreCloseThreshold";
	    public const string OutOfMovesDropperCloseThreshold = "OutOfMovesDropperCloseThreshold";
	    public const string OutOfMovesCustomerCloseThreshold = "OutOfMovesCustomerCloseThreshold";
	    public const string OutOfMovesIceCloseThreshold = "OutOfMovesIceCloseThreshold";
	    public const string OutOfMovesTrayCloseThreshold = "OutOfMovesTrayCloseThreshold";
	    public const string OutOfMovesTipJarCloseThreshold = "OutOfMovesTipJarCloseThreshold";
	    public const string OutOfMovesChainCloseThreshold = "OutOfMovesChainCloseThreshold";
	    public const string OutOfMovesDishesCloseThreshold = "OutOfMovesDishesCloseThreshold";

        public const string NumInvitesNeededForIncentivizedCoins = "NumInvitesNeededForIncentivizedCoins";
        public const string NumCoinsForIncentivizedInvites = "NumCoinsForIncentivizedInvites";

	    public const string AnalyticsMixPanel = "AnalyticsMixPanel";

	    public const string ResetGoldenHeartStartDateIfInTheFuture = "ResetGoldenHeartStartDateIfInTheFuture";

		public const string AppUpdateFrequencyHours = "AppUpdateFrequencyHours";
		public const string AppUpdateFrequencySessions = "AppUpdateFrequencySessions";
		public const string MaxMajorVersionDifference = "MaxMajorVersionDifference";
		public const string LatestVersion = "LatestVersion";
		public const string MinVersion = "MinVersion";
		public const string TeslaUrlFormat = "TeslaUrlFormat";

        public const string GameMetaAndroidGPGSFailOnce = "GameMetaAndroidGPGSFailOnce";

		public const string HideLastNLevels = "HideLastNLevels";
		public const string IntroductoryLevelCount = "IntroductoryLevelCount";
		public const string PromptForReviewAfterNWins = "PromptForReviewAfterNWins";

        public const string PushNotificationMilestones = "PushNotificationMilestones";

	    public const string MinLevelForUpcomingPopup = "MinLevelForUpcomingPopup";
	    public const string UpcomingPopupWaitHours = "UpcomingPopupWaitHours";
	    public const string ShouldShowComingSoon = "ShouldShowComingSoon";

	    public const string MinLevelToSkipGoalPopup = "MinLevelToSkipGoalPopup";
	    public const string RoadsideRewardFtueWait = "RoadsideRewardFtueWait";

		public const string LocalNotificationThrottleCap = "LocalNotificationThrottleCap";

		public const string LocalNotificationReminderFirstLevel = "LocalNotificationReminderFirstLevel";
		public const string LocalNotificationReminderFrequencyHours = "LocalNotificationReminderFrequencyHours";
		public const string LocalNotificationReminderFrequencyLevels = "LocalNotificationReminderFrequencyLevels";
        public const string IncentivizedEnableLocalNotificationsReward = "IncentivizedEnableLocalNotificationsReward";

		public const string LivesRefilledNotificationReminderFrequency = "LivesRefilledNotificationReminderFrequency";
        public const string NextDailyRewardNotificationReminderFrequency = "NextDailyRewardNotificationReminderFrequency";
		
	    /// <summary>
	    /// Here and on the next line, the words in the literal come in a different order from the
	    /// identifier; for example, this constant looks up
	    /// "EnabledCrossPromotionAppIncentivization". Keep the literals as they are when renaming.
	    /// </summary>
	    public const string CrossPromotionAppIncentivizationEnabled = "EnabledCrossPromotionAppIncentivization";
	    public const string CrossPromotionAppIncentivizedReward = "IncentivizedCrossPromotionAppReward";
	    public const string CrossPromotionAppFirstDisplayFrequencyHours = "CrossPromotionAppFirstDisplayFrequencyHours";
	    public const string CrossPromotionAppFirstLevelShown = "CrossPromotionAppFirstLevelShown";

	    public const string DisplayCoinBonusPercentBadgeInBank = "DisplayCoinBonusPercentBadgeInBank";

	    public const string UseNewLoginScreenUI = "UseNewLoginScreenUI";
	    public const string UseNonGrayGuestButtonLoginScreenUI = "UseNonGrayGuestButtonLoginScreenUI";

	    public const string StackAndroidLocalNotifications = "StackAndroidLocalNotifications";

	    public const string EnableInGameInviteSystem = "EnableInGameInviteSystem";

	    public const string MyChefGuestButtonABColorTest = "MyChefGuestButtonABColorTest";

	    public const string CoinBankNewLookABTest = "CoinBankNewLookABTest";

        public const string PreGamePowerupFTUEAwardOnlyOne = "PreGamePowerupFTUEAwardOnlyOne";
        public const string PreGamePowerupAlwaysStartDisabled = "PreGamePowerupAlwaysStartDisabled";

        //discounted assets promo
        public const string CoinSalePromotionRequiredLevel = "CoinSalePromotionRequiredLevel";
        public const string OutfitSpecialOfferPromotionRequiredLevel = "OutfitSpecialOfferPromotionRequiredLevel";
        public const string PowerupBasketPromotionRequiredLevel = "PowerupBasketPromotionRequiredLevel";
        // end discounted assets promo
        public const string HelpshiftSupportEnabled = "HelpshiftSupportEnabled";

        public const string EOCPopupAllowed = "EOCPopupAllowed"; 

        public const string InitialPhotoLevel = "InitialPhotoLevel";

        public const string AdProviderPriorities = "AdProviderPriorities";

        public const string ViralGateDecreasingPrice = "ViralGateDecreasingPrice";
        public const string ViralGatePurchaseGift = "ViralGatePurchaseGift";
        public const string ViralGateForceDisabled = "ViralGateForceDisabled";

        public const string CloseCallScore = "CloseCallScore";
        public const string CloseCallRecipes = "CloseCallRecipes";
        public const string CloseCallRecipeCountMultiplier = "CloseCallRecipeCountMultiplier";
        public const string CloseCallDrops = "CloseCallDrops";
        public const string CloseCallDropsToys = "CloseCallDropsToys";
        public const string CloseCallReveals = "CloseCallReveals";
        public const string CloseCallRevealObstacles = "CloseCallRevealObstacles";
        public const string CloseCallSquirrels = "CloseCallSquirrels"; 
        public const string CloseCallDigging = "CloseCallDigging";
        public const string CloseCallDiggingObstacles = "CloseCallDiggingObstacles"; 

        public const string EnableNotificationPrompt = "EnableNotificationPrompt";
        public const string NotificationPromptFirstLevel = "NotificationPromptFirstLevel";
        public const string NotificationPromptFrequencyHours = "NotificationPromptFrequencyHours";
        public const string NotificationPromptWinningStreak = "NotificationPromptWinningStreak";
        public const string MaxNotificationPromptPerInstall = "MaxNotificationPromptPerInstall";
        public const string ReviewPromptConsecutiveWins = "ReviewPromptConsecutiveWins";
        public const string ReviewPromptLevelPasses = "ReviewPromptLevelPasses";
        /// <summary>
        /// These three identifiers leave out the TestScene part that their literals contain, so the
        /// entries actually read are named like "PerformanceTestSceneHighFPSRequirement".
        /// </summary>
        public const string PerformanceHighFPSRequirement = "PerformanceTestSceneHighFPSRequirement";
        public const string PerformanceMediumFPSRequirement = "PerformanceTestSceneMediumFPSRequirement";
        public const string PerformanceLowFPSRequirement = "PerformanceTestSceneLowFPSRequirement";

	    public const string NextCheckForOffineSeedsHours = "NextCheckForOffineSeedsHours";

		public const string DDOfflineSeedEndpoint = "DDOfflineSeedEndpoint";
		public const string DDDefaultSegmentGroup = "DDDefaultSegmentGroup";
		
		/// <summary>
		/// The literal inserts Request, so this key reads "DDARequestEndpointURL", which is not the
		/// same text as the identifier.
		/// </summary>
		public const string DDAEndpointURL = "DDARequestEndpointURL";
		public const string DDAAdviceType = "DDAAdviceType";
		public const string DDARequestTimeout = "DDARequestTimeout";
		public const string DDAExcludeList = "DDAExcludeList";
		public const string DDAForceDifficulty = "DDAForceDifficulty";
		public const string DDAApplyToReplays = "DDAApplyToReplays";
		
		public const string BannerUnitIdIOS = "BannerUnitIdIOS";
		public const string BannerUnitIdAndroid = "BannerUnitIdAndroid";
		public const string InterstitialUnitIdIOS = "InterstitialUnitIdIOS";
		public const string InterstitialUnitIdAndroid = "InterstitialUnitIdAndroid";

		public const string BannerAdExclusionList = "BannerAdExclusionList";
		public const string BannerAdShowAfterCompletedLevels = "BannerAdShowAfterCompletedLevels";
		public const string BannerAdShowAfterDaysInstalled = "BannerAdShowAfterDaysInstalled";
		public const string BannerAdCapPerSessionOrTwoHrs = "BannerAdCapPerSessionOrTwoHrs";
		public const string InterstitialAdExclusionList = "InterstitialAdExclusionList";
		public const string InterstitialAdShowAfterCompletedLevels = "InterstitialAdShowAfterCompletedLevels";
		public const string InterstitialAdShowAfterDaysInstalled = "InterstitialAdShowAfterDaysInstalled";
		public const string InterstitialAdShowMaxPerSession = "InterstitialAdShowMaxPerSession";
		/// <summary>
		/// In these three literals Eligibility is spelled "Eligbility", and the coins-spent literal
		/// ends in "Spend". Lookups use those exact spellings, so changing the literals to match
		/// the identifiers would make them read different entries.
		/// </summary>
		public const string OfferwallEligibilityLevel = "OfferwallEligbilityLevel";
		public const string OfferwallEligibilityDaysPlayed = "OfferwallEligbilityDaysPlayed";
		public const string OfferwallEligibilityCoinsSpent = "OfferwallEligbilitySpend";
		
		public const string EA2EnableLocationSagaMap = "EA2EnableLocationSagaMap";
		public const string EA2EnableLocationOutOfEnergy = "EA2EnableLocationOutOfEnergy";
		public const string EA2EnableLocationCoinStore = "EA2EnableLocationCoinStore";
		public const string EA2EnableLocationRoundStart = "EA2EnableLocationRoundStart";
		public const string EA2EnableLocationRoundEnd = "EA2EnableLocationRoundEnd";

		/// <summary>
		/// The literal here is "EA2ByPassFTUECompletion", and the next line's literal is
		/// "EA2EligbilityLevel". Code and config must agree on these literals, whatever the
		/// identifiers say.
		/// </summary>
		public const string EA2EligibilityFTUECompletion = "EA2ByPassFTUECompletion";
		public const string EA2EligibilityLevel = "EA2EligbilityLevel";
		public const string EA2NumRewardPerDay = "EA2NumRewardPerDay";
		public const string EA2RewardTypeOverride = "EA2RewardTypeOverride";
		
		// Loggly config:
		public const string LogglyToken = "LogglyToken";
		public const string LogglyUriFormat = "LogglyUriFormat";
		public const string LogglyProcessInterval = "LogglyProcessInterval";
		public const string LogglyMaxEventsError = "LogglyMaxEventsError";
		public const string LogglyMaxEventsWarning = "LogglyMaxEventsWarning";
		public const string LogglyMaxEventsInfo = "LogglyMaxEventsInfo";
		public const string LogglyMaxEventsDebug = "LogglyMaxEventsDebug";
		public const string LogglyMaxEventsVerbose = "LogglyMaxEventsVerbose";
		public const string LogglyDau = "LogglyDau";
		public const string LogglyDauOptInPercent = "LogglyDauOptInPercent";
		public const string LogglyBatteryTrackingInterval = "LogglyBatteryTrackingInterval";
		public const string LogglyPuzzleState = "LogglyPuzzleState";

	    public const string FacebookTimeoutSeconds = "FacebookTimeoutSeconds";
	    public const string FacebookMaxHighScores = "FacebookMaxHighScores";

	    public const string FBEnergyRequestCooldownHrs = "FBEnergyRequestCooldownHrs";
	    public const string FBGiftCooldownHrs = "FBGiftCooldownHrs";

        public const string EnableCheats = "EnableCheats";

        public const string AppUpdateHeaderForcedTextId = "AppUpdateHeaderForcedTextId";
		public const string AppUpdateHeaderSuggestedTextId = "AppUpdateHeaderSuggestedTextId";
		public const string AppUpdateBodyForcedTextId = "AppUpdateBodyForcedTextId";
		public const string AppUpdateBodySuggestedTextId = "AppUpdateBodySuggestedTextId";

        public const string DlcBuildId = "DlcBuildId";

        public const string SwrveGameId = "SwrveGameId";
        public const string SwrveApiKey = "SwrveApiKey";

        public const string ENSUseSandbox = "ENSUseSandbox";

        /// <summary>
        /// This is not a key by itself but a composite format string: string.Format(LODLimitFormat,
        /// "A", "B") gives "LODAB", which is then passed to getValue. Passing the constant
        /// unformatted would look up the literal text, braces included. The two arguments are
        /// joined with no separator, so the pairs "A1","" and "A","1" both produce "LODA1".
        /// </summary>
        public const string LODLimitFormat = "LOD{0}{1}";
        /// <summary>
        /// This format takes one argument, so formatting with "A" yields "LODADevices". Since the
        /// limit format above also inserts its arguments straight after LOD, the arguments
        /// "A","Devices" there produce this same text.
        /// </summary>
        public const string LODDeviceListFormat = "LOD{0}Devices";

        public const string LoginPromoName = "LoginPromoName";
        public const string LoginPromoExpireTime = "LoginPromoExpireTime";
        public const string LoginPromoReward = "LoginPromoReward";
        public const string LoginPromoUIDescKey = "LoginPromoUIDescKey";
        public const string LoginPromoRewardQuantity = "LoginPromoRewardQuantity";
        
        public const string XpromoSurfacingLevel = "XpromoSurfacingLevel";
        public const string XpromoFirstSurfacingSession = "XpromoFirstSurfacingSession";
        public const string XpromoResurfacingSession = "XpromoResurfacingSession";
        public const string XpromoSurfacingEnergyCap = "XpromoSurfacingEnergyCap";

        public const string TeslaHost = "TeslaHost";

        public const string TargetFrameRate = "TargetFrameRate";

        public const string DisabledEmailInviteCountries = "DisabledEmailInviteCountries";
        public const string DisabledSMSInviteCountries = "DisabledSMSInviteCountries"; 

	    public const string DisableFTUEVariantFixup = "DisableFTUEVariantFixup";
	    public const string DisableEndOfChapterFixup = "DisableEndOfChapterFixup";
	    public const string EndOfChapterFixupStarsRestored = "EndOfChapterFixupStarsRestored";

        public const string OrangeThroneRequiredLevel = "OrangeThroneRequiredLevel";
    }

    /// <summary>
    /// T is inferred from the default, so getValue(Keys.BaseLives, 5) asks for an int and
    /// getValue(key, false), as ConfigSwitch does, asks for a bool. The default has two roles: it
    /// is forwarded to the manager, and it is returned unchanged when no manager is available.
    /// Nothing is cached, so every call makes a fresh container lookup, and a caller reading a
    /// value each frame pays that cost each time.
    /// </summary>
    public static T getValue<T>(string key, T defaultValue)
    {
        // The manager is fetched on every call rather than stored. Once a manager becomes
        // available in the container, later calls use it without any reset here.
        IGameConfigManager configManager = SubsystemContainerSingleton<GameSystems>.Get<IGameConfigManager>();

        // When no manager comes back, the caller gets its own default. Traced through
        // ConfigSwitch: every key reads false, so an entry with m_IsSet true mismatches and the
        // object is deactivated, while one whose entries all expect false stays active.
        if (configManager == null)
        {
            return defaultValue;
        }

        // How a missing key, or a stored value of another type, is handled is up to the manager's
        // GetValue; this method adds no conversion or error handling of its own.
        return configManager.GetValue(key, defaultValue);
    }
}
