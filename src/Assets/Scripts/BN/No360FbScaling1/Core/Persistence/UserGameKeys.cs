/*
 * Holds the text names under which game values are saved and read, in three nested groups of
 * string constants with no logic or state. Callers pass a constant to a key-value store, as the
 * gate popup classes do with ZUserKeys.GetBool and ZUserKeys.SetBool, so the constant's text is
 * what identifies the stored entry. These are const, so each value is compiled into the code that
 * uses it. Changing a value means entries saved under the old text are no longer reached through
 * that constant.
 */
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


/// <summary>
/// Has no members of its own besides the three nested groups, so it serves only as a prefix, as in
/// UserGameKeys.LocalKeys.Lives.
/// </summary>
public class UserGameKeys
{
    /// <summary>
    /// Every value in this group matches its constant name letter for letter except ThrottleCap.
    /// Two of these keys are read and written as booleans through ZUserKeys by the gate popups:
    /// EnableLocalNotifications_NextQuest and ShouldPlayVideoAdForChallenge.
    /// </summary>
    public class LocalKeys
    {
        public const string AppLaunchedCount = "AppLaunchedCount";
        public const string AppUpdateLastSeenPopup = "AppUpdateLastSeenPopup";
        public const string AppUpdateSessionsSincePopup = "AppUpdateSessionsSincePopup";
        public const string AppVersion = "AppVersion";
        public const string CoinStoreBonusExpireDate = "CoinStoreBonusExpireDate";
        public const string CoinStoreBonusPercentage = "CoinStoreBonusPercentage";
        public const string CreditsEarned = "CreditsEarned";
        public const string CurrentDifficultySeedOffset = "CurrentDifficultySeedOffset";
        public const string CurrentLevelCents = "CurrentLevelCents";
        public const string EnableNotifications = "EnableNotifications";
        public const string LastEnableNotificationPromptDate = "LastEnableNotificationPromptDate";
        public const string EnableNotificationPromptCount = "EnableNotificationPromptCount";
        /// <summary>
        /// These three switches are separate entries, so changing one leaves the other two
        /// untouched.
        /// </summary>
        public const string EnableLocalNotifications_LivesRefilled = "EnableLocalNotifications_LivesRefilled";
        public const string EnableLocalNotifications_NextDailyReward = "EnableLocalNotifications_NextDailyReward";
        /// <summary>
        /// ViralGatePopup reads this with a default of false, so a device that never stored it
        /// shows the remind-me checkmark cleared. RemindMeClicked writes it on and off.
        /// </summary>
        public const string EnableLocalNotifications_NextQuest = "EnableLocalNotifications_NextQuest";
        public const string LocalNotificationsUsed = "LocalNotificationsUsed";
        /// <summary>
        /// Its value ends in an underscore that the constant name lacks, so unlike its neighbours
        /// it cannot be rebuilt from the name. Code that needs this key should use the constant
        /// itself.
        /// </summary>
        public const string ThrottleCap = "ThrottleCap_";
        public const string TestLevelFeedbackPlayerNameKey = "TestLevelFeedbackPlayerNameKey";
        public const string LastFacebookAppRequestTime = "LastFacebookAppRequestTime";
        public const string LastFBEnergyRequestDate = "LastFBEnergyRequestDate";
        public const string LastFBSendEnergyDate = "LastFBSendEnergyDate";
        public const string FailedCurrentLevelCount = "FailedCurrentLevelCount";
        public const string CumulativeLevelWins = "CumulativeLevelWins";
        public const string CumulativeLevelFails = "CumulativeLevelFails";
        public const string EnableMusic = "EnableMusic";
        public const string EnableSfx = "EnableSfx";
        public const string EnableHints = "EnableHints";
        public const string GameQuality = "GameQuality";
        public const string HasEarnedCoins = "HasEarnedCoins";
        public const string HasLoggedInAtLeastOnce = "HasLoggedInAtLeastOnce";
        public const string HasReviewedApp = "HasReviewedApp";
        public const string LastReviewedAppVersion = "LastReviewedAppVersion";
        public const string LastDeclinedReviewAppVersion = "LastDeclinedReviewAppVersion";
        public const string InstallID = "InstallID";
        public const string LastMovedToMapStop = "LastMovedToMapStop";
        public const string LastSeenMainLocalNotificationPromptDate = "LastSeenMainLocalNotificationPromptDate";
        public const string LastSeenSendLivesPopupDate = "LastSeenSendLivesPopupDate";
        public const string LatestInstallDate = "LatestInstallDate";
        public const string Lives = "Lives";
        public const string LivesRefreshDate = "LivesRefreshDate";
        public const string CoinBuckets = "CoinBuckets";
        public const string MapEnterCount = "MapEnterCount";
        public const string NormanLineClearCounter = "NormanLineClearCounter";
        public const string NumIncentivizedInvites = "NumIncentivizedInvites";
        public const string PostedLocalNotifications = "PostedLocalNotifications";
        public const string RoundOverHistory = "RoundOverHistory";
        /// <summary>
        /// Both gate popup classes set this to true when they start a quest from the map rather
        /// than from inside a puzzle.
        /// </summary>
        public const string ShouldPlayVideoAdForChallenge = "ShouldPlayVideoAdForChallenge";
        public const string ShowOutOfContent = "ShowOutOfContent";
        public const string ShowOutOfContentLevelIndex = "ShowOutOfContentLevelIndex";
        public const string UniqueUserID = "UniqueUserID";
        public const string UserManagerSaveDataVersion = "UserManagerSaveDataVersion";
        public const string GameMetaPlatformNotFirstLogin = "GameMetaPlatformNotFirstLogin";
        public const string HasSeenBuyMovesFTUE = "HasSeenBuyMovesFTUE";
        public const string LastUptickTimeValue = "LastUptickTimeValue";
        public const string LastServerTimeStamp = "LastServerTimeStamp";
        public const string CheatTimeOffset = "CheatTimeOffset";
        public const string DurationSinceLastCompletedNewLevel = "DurationSinceLastCompletedNewLevel";
        public const string LastUserLoginDate = "LastUserLoginDate";
        public const string HasOpenedMailbox = "HasOpenedMailbox";
        public const string EA2NumClaimedRewardToday = "EA2NumClaimedRewardToday";
        public const string EA2LastClaimRewardDate = "EA2LastClaimRewardDate";
        public const string IAPBundledGifts = "IAPBundledGifts";
        public const string IAPBundledGiftsClaimed = "IAPBundledGiftsClaimed";
        public const string IAPTransactionJournal = "IAPTransactionJournal";
        public const string ImpulsePurchaseCount = "ImpulsePurchaseCount";
        public const string DDGameHistory = "DDGameHistory";
        public const string DDSeedTableLastFetched = "DDSeedTableLastFetched";
        public const string TelemetryEnabled = "TelemetryEnabled";
        public const string LocalTXQueue = "LocalTXQueue";
        public const string SWRVEGroup = "SWRVEGroup";
        public const string PendingRoundEndEvent = "PendingRoundEndEvent";
        public const string AchievementsState = "AchievementsState";
        public const string LocalLoginPromoReceipts = "LocalLoginPromoReceipts";
        public const string LocalUXMImageURL = "LocalUXMImageURL";
        public const string LastGeolocatedCountryCode = "LastGeolocatedCountryCode";
    }

    /// <summary>
    /// The grouping exists only in code, and only the value string reaches a store. A key here and
    /// a key in another group with the same text would therefore address the same entry if both
    /// were used against one store.
    /// </summary>
    public class LocServKeys
    {
        public const string LastCompletedLevelIndex = "LastCompletedLevelIndex";
        public const string ChallengeGiftedFriendsList = "ChallengeGiftedFriendsList";
        public const string CoinsEarned = "CoinsEarned";
        public const string CoinsSpent = "CoinsSpent";
        public const string CollectedMapRewards = "CollectedMapRewards";
        public const string DeviceList = "DeviceList";
        public const string FirstBootDate = "FirstBootDate";
        public const string GoldenHeartPropertyMask = "GoldenHeartPropertyMask";
        public const string HasAppInstalled = "HasAppInstalled";
        public const string InvitedFriendsCount = "InvitedFriendsCount";
        public const string FBSentEnergyGiftCount = "FBSentEnergyGiftCount";
        public const string FBSentEnergyRequestCount = "FBSentEnergyRequestCount";
        public const string LastCompletedNewLevelDate = "LastCompletedNewLevelDate";
        public const string TotalSpent = "TotalSpent";
        public const string UnlockedLevelSet = "UnlockedLevelSet";
        public const string UnlockedLevelSetGifts = "UnlockedLevelSetGifts";
        public const string LastRetrievedAppRequests = "LastRetrievedAppRequests";
        public const string NumGameSessions = "NumGameSessions";
        public const string UTCDateTimeOfLastUserRequest = "UTCDateTimeOfLastUserRequest";
        public const string NumPuzzleRoundsPlayed = "NumPuzzleRoundsPlayed";
        public const string SynergyID = "SynergyID";
        public const string GovID = "GovID";
        public const string HasSeenFetchFTUE = "HasSeenFetchFTUE";
        public const string HasSeenRubberBandFTUE = "HasSeenRubberBandFTUE";
        public const string LastLevelPreGamePowerupFTUESeen = "LastLevelPreGamePowerupFTUESeen";
        public const string HasSeenLeaderboard = "HasSeenLeaderboard";
        public const string HasSeenLevel1FTUE = "HasSeenLevel1FTUE";
        public const string HasSeenMapRewardsFTUE = "HasSeenMapRewardsFTUE";
        public const string HasSeenOrangeThroneIntroFTUE = "HasSeenOrangeThroneIntroFTUE";
        public const string HasSeenOrangeThroneExtraMovesFTUE = "HasSeenOrangeThroneExtraMovesFTUE";
        public const string HasSeenOrangeThroneSnowballIntroFTUE = "HasSeenOrangeThroneSnowballIntroFTUE";
        public const string HasSeenOrangeThroneSnowballWinFTUE = "HasSeenOrangeThroneSnowballWinFTUE";
        public const string HasSeenOrangeThroneSnowballLossFTUE = "HasSeenOrangeThroneSnowballLossFTUE";
        public const string PurchasedUnlimitedLivesTime = "PurchasedUnlimitedLivesTime";
        public const string HasSeenRemoveAdPopup = "HasSeenRemoveAdPopup";
        public const string LastCollectDailyRewardsDate = "LastCollectDailyRewardsDate";
        public const string FirstName = "FirstName";
        public const string LastName = "LastName";
        public const string SyncedGoldenHeartDurationHours = "SyncedGoldenHeartDurationHours";
        public const string SyncedGoldenHeartStartDate = "SyncedGoldenHeartStartDate";
        public const string Coins = "Coins";
        public const string ConsecutiveLoginDays = "ConsecutiveLoginDays";
        public const string DailyRewardTreasuresCollected = "DailyRewardTreasuresCollected";
        public const string ExcludeFriendPhotosList = "ExcludeFriendPhotosList";
        public const string LastCollectDailyCoinBonusDate = "LastCollectDailyCoinBonusDate";
        public const string LastConsecutiveDayLoginRewardDate = "LastConsecutiveDayLoginRewardDate";
        public const string LastSeenHelpFriendsDate = "LastSeenHelpFriendsDate";
        public const string LastTimedLevelCompletedDate = "LastTimedLevelCompletedDate";
        public const string LocalFriendSlotIndex = "LocalFriendSlotIndex";
        public const string UnreadAppRequestCount = "UnreadAppRequestCount";
        public const string UnreadAppRequests = "UnreadAppRequests";
        public const string LastSeenIEPromoID = "LastSeenIEPromoID";

        /// <summary>
        /// iconKeys begins with a lowercase letter, as do username, iconSyncURL and iconSyncFile
        /// below. Their values keep that exact casing, so a lookup that changes case names a
        /// different string.
        /// </summary>
        public const string iconKeys = "iconKeys";
        public const string IAPCount = "IAPCount";
        public const string IAPCents = "IAPCents";
        public const string IAPLastDate = "IAPLastDate";

        public const string username = "username";
        public const string IsFacebookFriend = "IsFacebookFriend";
        public const string iconSyncURL = "iconSyncURL";
        public const string iconSyncFile = "iconSyncFile";

        public const string RubberBandPrize_LastWin = "RubberBandPrize_LastWin";

        public const string COPPAAge = "COPPAAge";
        public const string CollectedFacebookConnectReward = "CollectedFacebookConnectReward";

        public const string LoginPromoReceipts = "LoginPromoReceipts";

        public const string GiftsSentToFriendsDates = "GiftsSentToFriendsDates";

        public const string PurchasedStarterPackIds = "PurchasedStarterPackIds";

        public const string ActiveUpsellPromotion = "ActiveUpsellPromotion";
        public const string EndedUpsellPromotions = "EndedUpsellPromotions";

        public const string MessageCenterManager_ReadRequests = "MessageCenterManager_ReadRequests";
        public const string MessageCenterManager_PendingGifts = "MessageCenterManager_PendingGifts";

        public const string LastOrangeThroneEventExperienced = "LastOrangeThroneEventExperienced";
        public const string HasSeenNewOrangeThroneEventPopup = "HasSeenNewOrangeThroneEventPopup";
    }

    /// <summary>
    /// The smallest group, four keys. Like the others, it only names entries and does not decide
    /// where or how they are stored.
    /// </summary>
    public class SocialKeys
    {
        public const string FriendsWithApp = "FriendsWithApp";
        public const string HighScores = "HighScores";
        public const string FriendProgress = "FriendProgress";
        public const string Rewards = "Rewards";
    }
}
