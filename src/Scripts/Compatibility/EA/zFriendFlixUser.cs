/*
 * Grants coins and gifts, merges a locally saved user with a server-fetched copy, tracks which
 * level sets are unlocked, and drives the app update prompt. A single MonoBehaviour instance is
 * published through the static instance property in Awake and cleared by a shutdown hook; the
 * static coin coroutines start on it, so Awake must have run first. Start waits for stored player
 * prefs before building the gift-name map, and waits for the first config load before running
 * LocalLoad, which registers the merge, save and purchase callbacks. Start also begins a per-frame
 * loop that shows a required update. Gifts pass through acceptGift or AcceptGiftCoinsAsync, which
 * log analytics through postGift and then raise UI refresh events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using com.ea.pets.model.proto;
using leash.core.iap;
using leash.core.logging;
using leash.core.shutdown;
using leash.core.subsystems;
using leash.core.time;
using leash.core.wallet.common;
using leash.core.wallet.common.models;
using leash.game;
using leash.game.analytics;
using leash.game.localization;
using leash.game.progress;
using leash.game.settings;
using leash.game.starterpack;
using leash.game.ui;
using leash.game.usermanager;
using leash.game.util;
using leash.game.state;
using leash.game.powerups;
using leash.core.config;

///////////////////////////////////////////////////////////
public class zFriendFlixUser : MonoBehaviour///////////////
///////////////////////////////////////////////////////////
{
    /// <summary>
    /// Delay in seconds passed to the delayed coin UI events when coins come from a reward in
    /// AcceptGiftCoinsAsync or from the default purchase callback.
    /// </summary>
    private const float ms_fCoinRewardUIEventDelay = 0.8f;

    /////////////////////////
    // public defines
    public static readonly float kDooberSpawnInterval = 0.50f;

    public const string IAP_BUNDLEDGIFT_CREDIT_SOURCE = "IAPBundle";

    /////////////////////////
    // public enums
    public enum GiftTypes
    {
        /// <summary>
        /// Names matter as well as values: AfterPlayerPrefsLocalLoad registers each member's
        /// lowercased name as a gift key, and getKeyForGiftType uses the name as is, so renaming a
        /// member changes which strings are accepted. getGiftType returns invalid for unknown keys.
        /// Types that acceptGift has no case for fall to the powerup lookup and do nothing if no
        /// powerup carries that gift type.
        /// </summary>
        life = 0,
        unlocklevelset = 1,     // special cased
        Progress = 2,
        ExtraMoves = 3,         // special cased
        Carrots = 4,
        BankedMoves = 5,
        PowerupTileclear = 6,
        OrangeThroneTierReward = 7,
        Coins = 8,
        invalid = 9,
        FtueCarrots = 10,       // Used to give a few carrots to use for shopping in the ftue result dialog.
        GoldenHeart = 11,       //golden hearts
        UNUSED6 = 12,
        LoginRewardKey = 13,    // login rewards give a key value pair "LoginRewardKey" -> "RewardSet.sLevelKey" used to queue up and track that specific reward being awarded.
        IAPCoinBonus24hours = 14, // this gift sets the coin bonus to the amount given for 24 hours.
        RandomPreGamePowerup = 15, // randomly awards a powerup that is fit for pre-game usage
        RandomInGamePowerup = 16, // randomly awards a powerup that is fit for in game usage
        ViralGatePass = 17, // used to signal that the user has gotten awarded a viral gate pass
        NoAds = 18,         // gives user the no-ads perk for 24 hours
        SilverHeart = 19,   //silver heart
        DiamondHeart = 20,  //diamond heart
        UNUSED7 = 21,
        UNUSED8 = 22,
        UNUSED9 = 23,
        PowerupExtraMoves = 24,
        Stars1 = 25,        // Gives the user 1 star for the level specified
        Stars2 = 26,        // Gives the user 2 star for the level specified
        Stars3 = 27,        // Gives the user 3 star for the level specified
        PowerupRowColumn = 28, // gives the RowColumn powerup directly.
        PowerupPregameLineclear = 29, //gives one pregame LineClear (rocket).
        PowerupPregameBomb = 30, //gives one pregame Bomb.
        PowerupPregameColorbomb = 31, //gives one pregame ColorBomb.
        InfiniteLives = 32, // gives the user 24 hours of unlimited lives
    }

    public enum GoldenHeartPresentType
    {
        Silver = 0,
        Gold = 1,
        Diamond = 2,
    }

    public enum GoldenHeartProperty
    {
        UnlimitedLives = 0,
        AtLeastOneDayLong = 1,
        BypassViralGates = 2,
    }

    public delegate void syncCallback(bool bSuccess);
    
    class CDictionaryCache
    {
        public int Hash { get; set; }
        public Dictionary<string, object> Dict { get; set; }
    }

    /// <summary>
    /// Shared result box: the caller creates it, passes it into a coin coroutine, and reads Success
    /// only after the coroutine has finished, because a coroutine cannot return a value.
    /// </summary>
    public class CAsyncOperationResult
    {
        public bool Success { get; set; }
    }

    /// <summary>
    /// Holds a coin amount that OnParseOperationEvent reports once as a first-boot coin transaction
    /// after the next successful save.
    /// </summary>
    private class SendFirstBootCoinAnalyticsData
    {
        public SendFirstBootCoinAnalyticsData(int nCoinAmount)
        {
            CoinAmount = nCoinAmount;
        }

        public int CoinAmount { get; private set; }
    }

    /// <summary>
    /// Set in Awake and set back to null by the shutdown hook; the static coin coroutines and the
    /// random-powerup tracking in acceptGift go through it, so they need it set.
    /// </summary>
    public static zFriendFlixUser instance { get; set; }

    /// <summary>
    /// Gift type of the actual powerup picked the last time a random pre-game or in-game powerup
    /// was accepted; only acceptGift writes it.
    /// </summary>
    public GiftTypes LastRandomPowerupGifted { get; set; }

    private ZEventBank          m_EventBank;
    
    /// <summary>
    /// Keys whose stored values zUser treats as integer lists; zUser checks membership through
    /// isDataKeyIntList, which is registered in Awake.
    /// </summary>
    public List<string>         m_ListIntKeys = new List<string>();
    /// <summary>
    /// Maps lowercased gift names, plus the alias lives, to gift types. AfterPlayerPrefsLocalLoad
    /// fills it; until then it is empty and getGiftType returns invalid for every key.
    /// </summary>
    private Dictionary<string,GiftTypes> m_Keys = new Dictionary<string, GiftTypes>();

    /// <summary>
    /// One-shot flag set by ForceNextShouldAutoSync and consumed by the next shouldAutoSync call
    /// made while logged in.
    /// </summary>
    private static bool ms_bForceNextShouldAutoSync = false;

    private static SendFirstBootCoinAnalyticsData ms_SendFirstBootCoinAnalyticsData = null;
    
    /// <summary>
    /// True once the update popup has been shown in this run; it blocks optional update prompts,
    /// but not required ones, until the next launch.
    /// </summary>
    private bool updateSeenThisSession = false;
    
    /// <summary>
    /// Guards LocalLoad so later config loads reported through OnConfigLoaded do not run it again.
    /// </summary>
    private bool m_InitialConfigLoaded = false;

    private static LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Game, "zFriendFlixUser");

    private static LogEmitter Log { get { return s_LogEmitter; } }

    public zFriendFlixUser()
    {
    }
    
    public static void ForceNextShouldAutoSync()
    {
        ms_bForceNextShouldAutoSync = true;
    }

    /// <summary>
    /// Returns true when logged in and either a force is pending or the map-entry count is a
    /// multiple of SyncFrequency. A forced sync also resets the counter and tells the user record
    /// to ignore the time between saves. Example: with SyncFrequency 3, a MapEnterCount of 6 gives
    /// 6 % 3 = 0 and true, and a count of 7 gives false. A logged-out user always gets false, and
    /// any pending force stays queued.
    /// </summary>
    public static bool shouldAutoSync(bool bForce = false)
    {
        if (zCurrentUser.instance.isLoggedIn())
        {
            if (bForce || ms_bForceNextShouldAutoSync)
            {
                ZUserKeys.SetInt("MapEnterCount", 0);
                zCurrentUser.SetIgnoresTimeBetweenSaves();
                ms_bForceNextShouldAutoSync = false;
                return true;
            }

            int nCountScreenEntered = ZUserKeys.GetInt("MapEnterCount", 0);
            int nSyncFrequency = Config.getValue<int>("SyncFrequency", 1);
            if ((nCountScreenEntered % nSyncFrequency) == 0)
            {
                return true;
            }
        }
        return false;
    }

    public static int coins()
    {
        // The balance comes straight from the local wallet, not from the lifetime CoinsEarned
        // counter that EarnCoins keeps.
        return LocalWallet.GetBalance();
    }

    public static bool hasTimeLapsed(bool bLocallyStored, string sDateKey, string sDateFormat, string sConfigKey, DateTime defaultTime, string sForceDebugValue, int nConfigMultiplier = 1, int nDefaultConfigValue = 24)
    {
        // The debug override returns true only when its name is non-empty and that debug bool is
        // on. Otherwise the stored date is compared with now; it comes from device prefs when
        // bLocallyStored is set and from the user record when it is not, with defaultTime as the
        // fallback. Example: config 24 and multiplier 2 give 48 hours, so a stored date 50 hours
        // ago returns true and one 40 hours ago returns false.
        if (sForceDebugValue.Length > 0 && DebugMenu.GetBool(sForceDebugValue, true))
        {
            return true;
        }

        DateTime curDate = AppTime.Now;
        if (bLocallyStored)
        {
            curDate = ZUserKeys.GetDate(sDateKey, sDateFormat, defaultTime);
        }
        else
        {
            curDate = zCurrentUser.instance.getDate(sDateKey, sDateFormat, defaultTime);
        }

        int nHoursToWait = Config.getValue<int>(sConfigKey, nDefaultConfigValue) * nConfigMultiplier;
        if (AppTime.Now.Subtract(curDate).TotalHours >= nHoursToWait)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Tries to add coins.  Outside of the service this needs to be wrapped in a coroutine.
    /// </summary>
    /// <param name="oResult">Whether coins were added or not</param>
    /// <param name="sItem">The item being added.</param>
    /// <param name="nQuantity">The amount being added</param>
    /// <param name="bRaiseEvent">If if should raise a CoinsEarnedEvent</param>
    public static IEnumerator tryAddCoinsAsync(CAsyncOperationResult oResult, string sItem, int nQuantity, bool bRaiseEvent = true, float uiEventDelay = 0f)
    {
        // Needs instance to be set because the wallet coroutine runs on this behaviour. A fresh
        // WalletTransactionResult is created and then dropped, so only oResult reports the
        // outcome.
        yield return instance.StartCoroutine(CurrencyAwardService.TryAddCoinsAsync(new WalletTransactionResult(), oResult, sItem, nQuantity, bRaiseEvent, uiEventDelay));
    }

    public static void onCoinsAdded(string sItem, int nQuantity, int nCoinDelta, int nTotalPurchaseCents, bool bRaiseEvent = true, float uiEventDelay = 0f)
    {
        // Only announces a coin change; it does not touch the wallet. The purchase-complete event
        // needs both bRaiseEvent and a positive delta. The UI refresh and display-increment events
        // are always raised after uiEventDelay, and analytics is logged at once.
        Log.Info("onCoinsAdded", "({0}, {1}, user, {2}, {3})", sItem, nQuantity, nCoinDelta, nTotalPurchaseCents);

        if (bRaiseEvent && nCoinDelta > 0)
        {
            CoinPurchaseComplete oCoinsEarned = new CoinPurchaseComplete(nCoinDelta);
            EventUtil.RaiseDelayed(oCoinsEarned, uiEventDelay);
        }

        UIConnectorUpdateEvent uiconnectorupdateevent = new UIConnectorUpdateEvent();
        EventUtil.RaiseDelayed(uiconnectorupdateevent, uiEventDelay);
        IncrementDisplayEvent oEvent = new IncrementDisplayEvent(GiftTypes.Coins, nCoinDelta);
        EventUtil.RaiseDelayed(oEvent, uiEventDelay);

        Analytics.CoinTransaction(nQuantity, sItem, nCoinDelta, nTotalPurchaseCents);
    }

    public static float CalcIAPProductCentsPerQuantity(InAppPurchaseProduct pFromProduct)
    {
        // Example: PriceInCents 499 and Quantity 1000 give 0.499 cents per coin. A zero or
        // negative quantity returns 0 instead of dividing.
        int nQuantity = pFromProduct.Quantity;
        if (nQuantity > 0)
        {
            float fCentsPerQuantity = ((float) pFromProduct.PriceInCents) / ((float) nQuantity);
            return fCentsPerQuantity;
        }
        return 0f;
    }

    public static int CalcIAPProductTotalPurchaseCents(InAppPurchaseProduct pFromProduct)
    {
        // Rebuilds the price from the per-unit rate: 0.499 × 1000 rounds to 499. A zero quantity
        // gives 0.
        float fCentsPerQuantity = CalcIAPProductCentsPerQuantity(pFromProduct);

        return Mathf.RoundToInt(fCentsPerQuantity * pFromProduct.Quantity);
    }

    public static void EarnCoinsFromIAPProduct(InAppPurchaseProduct pFromProduct, int nQuantity, bool bRaiseEvent = true, float uiEventDelay = 0f)
    {
        // Argument order matters: the product's Quantity goes into EarnCoins as the coin count,
        // and nQuantity goes in as the number of products bought. The per-coin rate turns into the
        // purchase value, so 1000 coins at 0.499 cents each give 499 cents. The earned-coins
        // analytics and event follow the shared EarnCoins path.
        EarnCoins(pFromProduct.FriendlyNameAN, nQuantity, pFromProduct.Quantity, "IAP", CalcIAPProductCentsPerQuantity(pFromProduct), bRaiseEvent, uiEventDelay);

        // SPC-4312 - Need to log this event because Swrve does not seem to have 
        // one so implementing our own
        AnalyticsService.LogEvent_CoinsEarned(pFromProduct.Quantity, "Purchase", true);
        ZEventSystem.Raise(new CoinsEarnedEvent(pFromProduct.Quantity, true));
    }

    public static void EarnCoinsFromGrind(string sItem, int nQuantity, int nCoinsToAdd, bool bRaiseEvent = true, float uiEventDelay = 0f)
    {
        // Grind coins carry zero cents per coin, so the reported purchase value is always 0.
        EarnCoins(sItem, nQuantity, nCoinsToAdd, "Grind", 0, bRaiseEvent, uiEventDelay);

        // SPC-4312 - Need to log this event because Swrve does not seem to have 
        // one so implementing our own
        AnalyticsService.LogEvent_CoinsEarned(nCoinsToAdd, sItem, false);
        ZEventSystem.Raise(new CoinsEarnedEvent(nCoinsToAdd, false));

    }

    private static void EarnCoins(string sItem, int nQuantity, int nCoinsToAdd, string sBucketBaseName, float fBucketCentsPerCoin, bool bRaiseEvent = true, float uiEventDelay = 0f)
    {
        // Shared tail of the purchase and grind paths. For a positive amount it converts coins to
        // cents, marks HasEarnedCoins and adds to the lifetime CoinsEarned counter; for example,
        // 200 already earned plus 50 stores 250. A zero or negative amount skips all of that but
        // still goes through UpdateCoins with 0 cents.
        int nTotalPurchaseCents = 0;
        if (nCoinsToAdd > 0)
        {
            nTotalPurchaseCents = Mathf.RoundToInt(fBucketCentsPerCoin*nCoinsToAdd);

            zCurrentUser.instance.setBool("HasEarnedCoins", true);

            int nTotalCoinsEarned = zCurrentUser.instance.getInt("CoinsEarned", 0);
            zCurrentUser.instance.setInt("CoinsEarned", nTotalCoinsEarned + nCoinsToAdd);
        }

        UpdateCoins(sItem, nQuantity, nCoinsToAdd, nTotalPurchaseCents, bRaiseEvent, uiEventDelay);
    }

    // Called after coins have been updated to raise/log everything
    private static void UpdateCoins(string sItem, int nQuantity, int nCoinDelta, int nTotalPurchaseCents, bool bRaiseEvent = true, float uiEventDelay = 0f)
    {
        onCoinsAdded(sItem, nQuantity, nCoinDelta, nTotalPurchaseCents, bRaiseEvent, uiEventDelay);
        // Progress listeners are notified at once, while the coin UI events above may still be
        // waiting on their delay.
        ZEventSystem.Raise(new UserProgressUpdatedEvent());
    }

    public static bool isGiftAllowed(GiftTypes gift)
    {
        // A gift with no matching powerup is always allowed; a powerup gift is allowed only when
        // its inventory item is unlocked. For the random types the check runs against a freshly
        // picked random powerup, so two calls may look at different items.
        PowerupInventoryItem oInvItem = getPowerupInv(gift);
        return (oInvItem == null || oInvItem.unlocked);
    }

    // generate the powerup value that would be set to gift (if there
    // is one)
    public static Powerup getPowerup(GiftTypes gift)
    {
        IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
        // Random types shuffle the pre-game or in-game inventory list (the bool selects pre-game)
        // and take the first entry that is unlocked and not a test powerup; if there is none, they
        // take the first shuffled entry even if it is locked. Other types look up the definition
        // whose m_GiftType matches, which gives null when there is none.
        switch (gift)
        {
            case GiftTypes.RandomInGamePowerup:
            case GiftTypes.RandomPreGamePowerup:
            {
                var tempInventory = gameManager.powerupInventory.getInvList(gift == GiftTypes.RandomPreGamePowerup);
                var shuffled = AIUtils.Shuffle(tempInventory, null);
                var unlockedNonTestPowerup = shuffled
                    .Where(pu => pu.unlocked && !pu.getPowerup.m_IsTest)
                    .FirstOrDefault() ?? shuffled.FirstOrDefault();
                return unlockedNonTestPowerup.getPowerup;
            }
            default:
                return SubsystemContainerSingleton<GameSystems>.Get<IPowerupDefinitionManager>().PowerupsDB.m_Powerups.Find(pu => pu.m_GiftType == gift);
        }
    }

    // generate the powerup value that would be set to gift (if there
    // is one)
    public static PowerupInventoryItem getPowerupInv(GiftTypes gift)
    {
        Powerup pu = getPowerup(gift);
        if (pu != null)
        {
            // The inventory item is found by the powerup's display name, so the definition and the
            // inventory must agree on that name.
            return SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().powerupInventory.getInv(pu.m_DisplayName);
        }
        return null;
    }

    // returns true if the key given is inside the gift data list
    // and is a valid enum in GiftTypes.
    public bool isGift(string sKey)
    {
        return (getGiftType(sKey) != GiftTypes.invalid);
    }

    public GiftTypes getGiftType(string sKey)
    {
        GiftTypes outVal;
        // Matching ignores case and surrounding spaces: " Coins " becomes "coins" and maps to
        // Coins, and "lives" maps to life through the alias.
        if(m_Keys.TryGetValue(sKey.ToLower().Trim(), out outVal))
        {
            return outVal;
        }

        return GiftTypes.invalid;
    }

    private enum eGiftActions
    {
        Receive,
        Send,
        Request,
    }

    // The enter / exit gift is being sent and its been accepted by someone (Enter.)
    // or it's being asked for (Exit.)
    private static void postGift(eGiftActions action, GiftTypes gift, int nQuantity, bool bIsReward = false, string source = null)
    {
        // Only Receive and Send log anything; Request does nothing. Receive logs the request event
        // type and adds 1 to FBSentEnergyRequestCount. Send logs the gift event type and adds 1 to
        // FBSentEnergyGiftCount. The gift name, the quantity and the Reward or Gift tag are added
        // in that order under one enumeration key.
        if ((action == eGiftActions.Receive) || (action == eGiftActions.Send))
        {
            // send analytics event
            AnalyticsEventData oGiftEvent = Analytics.CreateEventData(action == eGiftActions.Receive ? SynergyTrackingEventType.EVT_TRACKINGEVENTTYPE_FB_REQUEST : SynergyTrackingEventType.EVT_TRACKINGEVENTTYPE_FB_GIFT);
            if (oGiftEvent != null)
            {
                oGiftEvent.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, gift.ToString());
                oGiftEvent.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, nQuantity.ToString());
                oGiftEvent.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, bIsReward ? "Reward" : "Gift");
                SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().LogEvent(oGiftEvent);
            }

            // record formal tracking event
            if (action == eGiftActions.Receive)
            {
                // SPC-4289
                ZUserKeys.AddInt("FBSentEnergyRequestCount", 1);
            }
            else
            {
                // SPC-4289
                ZUserKeys.AddInt("FBSentEnergyGiftCount", 1);
            }
        }
    }

    // Given an apprequest value, add in the gift if it's valid to
    // the player's accounts.
    public static void acceptGift(GiftTypes gift, int nQuantity, bool bIsReward = false, string source = null, bool showDoober = true)
    {
        var playerLivesRuntime = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
        var playerProgressRuntime = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
        
        // Analytics are posted before the switch, so every gift type is logged first, including
        // the Coins case that is then refused. Every case except Coins ends with the UI refresh
        // event at the bottom.
        postGift(eGiftActions.Receive, gift, nQuantity, bIsReward, source);
        switch (gift)
        {
            case GiftTypes.life:
            {
                playerLivesRuntime.GiftedLife (nQuantity, source, showDoober);
                break;
            }
            case GiftTypes.IAPCoinBonus24hours:
            {
                // The quantity is a percentage: 25 gives a 25% coin store bonus that expires one
                // day after this call, through the property setter.
                CoinStoreGiftBonusPercentage = nQuantity;
                break;
            }
            case GiftTypes.ViralGatePass:
            {
                // Completes the active gate if there is one; with no active gate the pass has no
                // effect.
                ChapterRuntime viralGateChapter = playerProgressRuntime.GetCurrentActiveViralGateChapter ();
                if (viralGateChapter != null)
                    viralGateChapter.CompleteGate ("Gift");
                break;
            }
            case GiftTypes.NoAds:
            {
                // whenever people activate the cross promo popup it automatically acts as spending action
                // so if there is no actual spending associated with this action, add a minimum amount to trigger the hearts
                if (zCurrentUser.instance.totalSpent == 0)
                    zCurrentUser.instance.totalSpent = 0.02f;
                break;
            }
            case GiftTypes.Coins:
            {
                // Coins need the asynchronous wallet path, so this case logs an error and returns
                // before the UI refresh at the end.
                Log.Error("acceptGift", "zFriendFlixUser.acceptGift not implemented for GiftTypes.Coins.  Use acceptGiftCoinsAsync instead.");
                return;
            }
            case GiftTypes.Progress:
            {
                // Here the quantity is a level index, not a count.
                playerProgressRuntime.SimulateLevelProgressUpToIndex(nQuantity);
                break;
            }
            case GiftTypes.Stars1:
            {
                // For star gifts the quantity is the overall level index, and the star count comes
                // from the gift type.
                LevelRuntime targetLevel = playerProgressRuntime.GetLevelFromOverallIndex(nQuantity);
                targetLevel.GiftStars(1);
                break;
            }
            case GiftTypes.Stars2:
            {
                LevelRuntime targetLevel = playerProgressRuntime.GetLevelFromOverallIndex(nQuantity);
                targetLevel.GiftStars(2);
                break;
            }
            case GiftTypes.Stars3:
            {
                LevelRuntime targetLevel = playerProgressRuntime.GetLevelFromOverallIndex(nQuantity);
                targetLevel.GiftStars(3);
                break;
            }
            case GiftTypes.InfiniteLives:
            {
                // The quantity is in hours: 24 gives unlimited lives until now plus 24 hours.
                playerLivesRuntime.PurchaseInfiniteLives(AppTime.Now.AddHours(nQuantity));
                break;
            }
            default:
            {
                // POWERUPS ( the enum)
                PowerupInventoryItem invItem = getPowerupInv(gift); 
                if (invItem != null)
                {
                    invItem.gifted(nQuantity, "gifted");

                    if (gift == GiftTypes.RandomPreGamePowerup || gift == GiftTypes.RandomInGamePowerup)
                    {
                        // getPowerupInv has just picked the random item, so its real gift type is
                        // recorded for later readers.
                        instance.LastRandomPowerupGifted = invItem.getPowerup.m_GiftType;
                    }
                }
                break;
            }
        }

        // handle all updates that are the same regardless of gift type.
        ZEventSystem.Raise(new UIConnectorUpdateEvent());
    }

    public static IEnumerator AcceptGiftCoinsAsync(CAsyncOperationResult result, string itemId, bool bIsReward = false, string source = null)
    {
        // Convenience overload: the wallet transaction details are dropped and only result is
        // filled. Yielding the inner IEnumerator runs it as a nested coroutine.
        yield return AcceptGiftCoinsAsync(new WalletTransactionResult(), result, itemId, bIsReward, source);
    }

    public static IEnumerator AcceptGiftCoinsAsync(WalletTransactionResult txResult, CAsyncOperationResult result, string itemId, bool bIsReward = false, string source = null)
    {
        // Success starts as true and is cleared by the empty-id check or by the wallet coroutine,
        // so callers must wait for the coroutine to end before reading it.
        result.Success = true;

        if (string.IsNullOrEmpty(itemId))
        {
            // An empty item id fails without touching the wallet and fills txResult with an
            // invalid-transaction error and a zero balance change.
            Log.Error("AcceptGiftCoinsAsync", "itemId is null or empty.");
            txResult.Error = WalletTransactionResult.TransactionError.InvalidTransaction;
            txResult.BalanceChange = 0;
            txResult.ItemId = itemId;
            result.Success = false;
            yield break;
        }

        // Rewards delay the coin UI events by 0.8 seconds, while direct gifts show them at once.
        // The item id names the wallet item, and one unit of it is added.
        float delay = bIsReward ? ms_fCoinRewardUIEventDelay : 0f;
        int quantity = 1;
        bool raiseEvent = true;
        yield return instance.StartCoroutine(CurrencyAwardService.TryAddCoinsAsync(txResult, result, itemId, quantity, raiseEvent, delay));
        if (result.Success)
        {
            // Gift analytics are posted only when the award succeeds.
            postGift(eGiftActions.Receive, GiftTypes.Coins, quantity, bIsReward, source);
        }
    }
    
    public static void initLevelSetLock()
    {
        // A fresh user reads -1, so level set 0 is unlocked; an existing unlock is left as it is.
        if (getLastUnlockedLevelSet() < 0)
        {
            unlockLevelSet(0);
        }
    }
    
    public void Start()
    {
        // log in to parse local data.
        WelmeRa.PlayerPrefs.Instance.ExecuteAfterLoad(AfterPlayerPrefsLocalLoad);

        SubsystemContainerSingleton<GameSystems>.Get<IGameConfigManager>().OnConfigLoaded(HandleConfigLoaded);
        
        StartCoroutine(crVersionUpdate());
    }

    private void AfterPlayerPrefsLocalLoad()
    {
        // Dictionary.Add throws on a duplicate key, so this relies on m_Keys being empty when it
        // runs. The alias lives goes in first, then every enum name in lowercase, for example
        // PowerupRowColumn as poweruprowcolumn. The name invalid is registered too and maps to
        // invalid, so isGift still returns false for it.
        m_Keys.Add("lives", GiftTypes.life);

        GiftTypes[] kGiftTypesValues = (GiftTypes[])Enum.GetValues(typeof(GiftTypes));

        for(int i = 0; i < kGiftTypesValues.Length; i++)
        {
			m_Keys.Add(kGiftTypesValues[i].ToString().ToLower(), kGiftTypesValues[i]);
        }
    }
    
    private void HandleConfigLoaded()
    {
        if (!m_InitialConfigLoaded)
        {
            m_InitialConfigLoaded = true;
            LocalLoad();
        }
    }

    private void LocalLoad()
    {
        // Makes sure level set 0 is unlocked, registers the merge and save callbacks before the
        // current user's InitOnStart runs, then installs the default purchase handler.
        // CheckForUpdates reads the two debug toggles created at the end.
        initLevelSetLock();
        
        ICurrentUser currentUser = zCurrentUser.instance;

        CParseWrapper.SetUpdateUserDataFromParseCallback(updateUserDataFromParse);
        CParseWrapper.SetSaveToParseSuccessfulCallback(OnSaveToParse);
        CParseWrapper.InitDebugMenu();
        currentUser.InitOnStart();
        
        SubsystemContainerSingleton<GameSystems>.Get<IIAPManager>().SetDefaultIAPPurchaseCompleteCallback(defaultIAPPurchaseCompleteCallback);

        DebugMenu.AddBool("UpdateFlow/Force Update Available", false, null, true);
        DebugMenu.AddBool("UpdateFlow/Force Update Required", false, null, true);
    }

    // callback from native code when a purchase completes.
    void defaultIAPPurchaseCompleteCallback( InAppPurchaseProduct product )
    {
        // Registered in LocalLoad. Purchases that arrive here use the reward delay for their coin
        // UI events.
        DoIAPPurchase(product, 0, ms_fCoinRewardUIEventDelay);
    }

    public static void DoIAPPurchase(InAppPurchaseProduct pProduct, int nTotalPurchaseCents, float fUIEventDelay = 0)
    {
        // A null product is ignored. Coins are credited as one unit of the product. When the
        // product has bundled gifts, the starter pack manager is notified first, and then each
        // gift is accepted in list order with source IAPBundledGift and with doobers shown.
        if (pProduct != null)
        {
            EarnCoinsFromIAPProduct(pProduct, 1, true, fUIEventDelay);

            if (pProduct.BundledGifts != null && pProduct.BundledGifts.Count > 0)
            {
                IStarterPackManager starterPackManager = SubsystemContainerSingleton<GameSystems>.Get<IStarterPackManager>();
                starterPackManager.OnIAPProductPurchased(pProduct);

                for (int iBundleIndex = 0, nBundleCount = pProduct.BundledGifts.Count; iBundleIndex < nBundleCount; ++iBundleIndex)
                {
                    BundledGift kBundle = pProduct.BundledGifts[iBundleIndex];
                    acceptGift(kBundle.GiftType, kBundle.Quantity, false, "IAPBundledGift", true);
                }
            }
        }
    }

    // Use this for initialization
    public void Awake()
    {
        // Setting instance in Awake makes it available before any Start runs; the shutdown hook
        // sets it back to null. zUser also gets its int-list predicate here.
        instance = this;
        // register that this singleton needs to be destroyed at shutdown
        IShutdownHook shutdownHook = SubsystemContainerSingleton<GameSystems>.Get<IShutdownHook>();
        shutdownHook.AddHook( () => { instance = null; } );
        
        updateSeenThisSession = false;
        
        zUser.setDataKeyListIntCheck(isDataKeyIntList);
    }

    bool isDataKeyIntList(string sKey)
    {
        // A linear search of the public list, so a key added to m_ListIntKeys at any time counts
        // from the next query on.
        return m_ListIntKeys.Contains(sKey);
    }
    
    public void OnEnable()
    {
        // Listeners exist only while the behaviour is enabled and are removed in OnDisable. If
        // config is already loaded, the update flags are computed now; otherwise they stay false
        // until the next config-updated event.
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<CParseOperationEvent>(OnParseOperationEvent),
            ZEventBank.Listener<GameConfigUpdatedEvent>(OnGameConfigUpdatedEvent),
            ZEventBank.Listener<ApplicationPauseEvent>(OnApplicationPauseEvent),
            ZEventBank.Listener<ApplicationQuitEvent>(OnApplicationQuitEvent),
            ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent)
        );
        
        IGameConfigManager configManager = SubsystemContainerSingleton<GameSystems>.Get<IGameConfigManager>();
        if ((configManager != null) && (configManager.ConfigLoaded == true))
        {
            CheckForUpdates();
        }
    }

    public void OnDisable()
    {
        m_EventBank.RemoveAll();
    }

     /// <summary>
     /// Only CheckForUpdates writes these flags. updateRequired drives the per-frame popup loop;
     /// updateAvailable matters only inside CheckShowAppUpdate.
     /// </summary>
     public bool updateRequired { get; private set; }
     public bool updateAvailable { get; private set; }
     
    private void OnGameConfigUpdatedEvent(GameConfigUpdatedEvent evt)
    {
        CheckForUpdates();
    }
    
    private void CheckForUpdates()
    {
        string appVersion = zApplication.getVersion();
        string latestVersion = Config.getValue<string>("LatestVersion", "0"); // if we don't get the value from config, treat any current version as updated
        string minVersion = Config.getValue<string>("MinVersion", "0"); // if we don't get the value from config, treat any current version as updated
        
        bool bForceAvailable = DebugMenu.GetBool("UpdateFlow/Force Update Available");
        bool bForceRequired = DebugMenu.GetBool("UpdateFlow/Force Update Required");
        
        if (bForceAvailable || bForceRequired)
        {
            // Debug forcing appends a digit to the current version for the latest version, so
            // 1.4.2 becomes 1.4.21. Force Required also sets the minimum to that same string, so
            // both flags are computed from it.
            latestVersion = appVersion + "1";
            if (bForceRequired)
                minVersion = latestVersion;
        }
        
        updateAvailable = (zApplication.CompareVersions(appVersion, latestVersion) < 0); // if the app version is less than the latest version
        updateRequired = (zApplication.CompareVersions(appVersion, minVersion) < 0); // if the app version is less than the min version
    }
    
    private IEnumerator crVersionUpdate ()
    {
        // Runs for the life of the behaviour, one check per frame. It first waits each frame until
        // the game manager exists. After that, only a required update triggers a popup attempt,
        // and never in the puzzle or map state. The attempt itself is skipped while the popup is
        // visible, so popups do not stack frame after frame.
        IGameManager game = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();

        for (; ;)
        {
            while(game == null)
            {
                game = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
                yield return null;
            }
            
            eStates eState = game.gameState;

            // we limit these types of popups from showing during the puzzle and on the map.
            if( updateRequired && eState != eStates.puzzle && eState != eStates.map )
            {
                TryToShowAppUpdatePopup();
            }

            yield return null;
        }
    }
    
    private void OnUIMessageEvent(UIMessageEvent e)
    {
        // "Later" resets the limiters and closes the popup. "Confirm" sends an analytics event,
        // resets the limiters and opens the store page after a short wait. Any other command is
        // ignored.
        switch (e.command)
        {
            case "appupdatepopup_later":
                {
                    OnAppUpdateDeclined();
                    DestroyAppUpdatePopup();
                    break;
                }
            case "appupdatepopup_confirm":
                {
                    OnAppUpdateConfirmed();
                    AppUpdate();
                    break;
                }
        }
    }

    private void TryToShowAppUpdatePopup()
    {
        IUIGlobal oUIGlobalMgr = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();

        // The show event is raised only when the UI manager exists and no update popup is visible.
        // Showing the popup marks the session and resets the limiters.
        if (CheckShowAppUpdate())
        {
            if ((oUIGlobalMgr != null) && (!oUIGlobalMgr.IsAppUpdatePopupVisible()))
            {
                ZEventSystem.Raise(new ShowUpdateEvent());
                OnAppUpdateShown();
            }
        }
    }

    private void DestroyAppUpdatePopup()
    {
        // The popup is hidden through IUIGlobal only when UIManager.Get is null; otherwise this
        // method does nothing.
        if (UIManager.Get == null)
        {
            IUIGlobal oUIGlobalMgr = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
            oUIGlobalMgr.HideAppUpdatePopup();
        }
    }

    public bool CheckShowAppUpdate()
    {
        // required updates show 100% of the time
        if (updateRequired)
            return true;
            
        // Optional updates show at most once per run, and either limiter can allow them: the
        // session count or the time since the last popup. With a frequency of 3, counts 0 and 3
        // pass while 1 and 2 do not. A frequency of 0 turns off the session rule but not the hour
        // rule.
        if (updateAvailable && !updateSeenThisSession)
        {
            // no popups during session
            {
                int nSessionWaitCount = ZUserKeys.GetInt("AppUpdateSessionsSincePopup", 0);
                int nSessionFrequency = Config.getValue<int>("AppUpdateFrequencySessions", 3); // 0 means never popup

                if (nSessionFrequency > 0 && (nSessionWaitCount % nSessionFrequency) == 0)
                    return true;
            }

            // no popups for 24 hours
            {
                // A missing date reads as DateTime.MinValue, so the hour rule passes on the first
                // check. With AppUpdateFrequencyHours at 24, a popup last seen at 09:00 allows
                // another only after 09:00 the next day.
                DateTime lastPopupDateTime = ZUserKeys.GetDate("AppUpdateLastSeenPopup", DateTime.MinValue);
                DateTime nextPopupDateTime = lastPopupDateTime.AddHours(Config.getValue<int>("AppUpdateFrequencyHours", 24));
                if (AppTime.Now > nextPopupDateTime)
                    return true;
            }
        }

        return false;
    }
    
    public void OnAppUpdateShown()
    {
        // The session is marked before the reset, so optional prompts stop for the rest of this
        // run while required ones still pass CheckShowAppUpdate.
        updateSeenThisSession = true;
        ResetAppUpdateLimiters();
    }
    
    public void OnAppUpdateConfirmed()
    {
        ZSwrve.instance.SendEvent("app_update_confirmed");
        ResetAppUpdateLimiters();
    }
    
    public void OnAppUpdateDeclined()
    {
        ResetAppUpdateLimiters();
    }
    
    private void ResetAppUpdateLimiters()
    {
        // Sets the session counter to zero and stamps the current time, so both limiters start
        // over; Save writes them to disk at once.
        ZUserKeys.SetInt("AppUpdateSessionsSincePopup", 0);
        ZUserKeys.SetDate("AppUpdateLastSeenPopup", AppTime.Now, "yyyy-MM-ddTHH:mm:ssK");
        ZUserKeys.Save();
    }
    
    private void AppUpdate()
    {
        StartCoroutine(AppUpdateCR());
    }

    private IEnumerator AppUpdateCR()
    {
        // The short wait comes before the store URL is opened; an empty URL opens nothing.
        Log.Info("AppUpdateCR", "Starting wait 0.25 seconds...");
        yield return new WaitForSeconds(0.250f);

        string sURL = zApplication.GetAppStoreURL();

        if (string.IsNullOrEmpty(sURL) == false)
        {
            Application.OpenURL(sURL);
        }
    }
    
    private void OnApplicationQuitEvent(ApplicationQuitEvent evt)
    {
        {
            // we're quitting: user may be done with this session and closing the app
            ZUserKeys.AddInt("AppUpdateSessionsSincePopup", 1);
        
            // Quitting counts as the end of a session for the update limiter, and the count is
            // saved at once.
            ZUserKeys.Save();
        }
    }
    
    private void OnApplicationPauseEvent(ApplicationPauseEvent evt)
    {
        // Only a resume (pause false) counts: it resets the connection flag, adds 1 to the
        // update-limiter and game-session counters, and saves.
        if (evt.pause == false)
        {
            zCurrentUser.instance.resetConnectionFlag();
            ZUserKeys.AddInt("AppUpdateSessionsSincePopup", 1);
            ZUserKeys.AddInt("NumGameSessions", 1);
            ZUserKeys.Save(); // flush to disk since persistence to disk only occurs when save is called
        }
    }

    private void OnParseOperationEvent(CParseOperationEvent evt)
    {
        if (evt.Operation == CParseWrapper.EOperation.SaveData && evt.Result)
        {
            // After a successful save, a pending first-boot coin amount is reported once and then
            // cleared, so later saves do not report it again.
            if (ms_SendFirstBootCoinAnalyticsData != null)
            {
                Analytics.CoinTransaction(1, "FirstBoot", ms_SendFirstBootCoinAnalyticsData.CoinAmount, 0);
                ms_SendFirstBootCoinAnalyticsData = null;
            }
        }
        else if (evt.Operation == CParseWrapper.EOperation.Login && evt.Result)
        {
            ICurrentUser user = zCurrentUser.instance;
            IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
            IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
            IPlayerLives playerLives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
            
            // All four services must exist; otherwise the login handling is skipped.
            if (user != null && gameManager != null && playerProgress != null && playerLives != null)
            {
                // If this is the first time logging in, set the user's progress to where they are now
                LevelRuntime lastMapLevel = playerProgress.GetFurthestUnlockedLevel();
                int nLastMapIndex = lastMapLevel.OverallLevelIndex;
                
                // Runs only while the LastMovedToMapStop key is absent and the furthest level is
                // past index 0. It then selects that level on the map (skipped while tests are
                // simulating) and stores the index, so it does not run again.
                if (ZUserKeys.HasKey("LastMovedToMapStop") == false && nLastMapIndex > 0)
                {
                    if (TestSetup.IsSimulating == false)
                    {
                        gameManager.SetSelected(lastMapLevel);
                    }

                    ZUserKeys.SetInt("LastMovedToMapStop", nLastMapIndex);
                }

                // A new account with no unlocked level (an index below 0) gets level set 0 as a
                // first-time unlock, which also clears the gate gifts.
                if ((nLastMapIndex < 0) && CParseWrapper.IsNewAccount)
                {
                    unlockLevelSet( 0, true );
                }
            }
        }
    }
    
    
    public static string getLevelKey(int nLevelIndex)
    {
        // Example: index 7 gives Level7Data.
        return string.Format("Level{0}Data", nLevelIndex);
    }
    
    public static string getUnreadAppRequestKey(int nIndex)
    {
        // Pads to three digits: 5 gives AppRequest005, and 1234 stays AppRequest1234.
        return string.Format("AppRequest{0}", nIndex.ToString("000"));
    }

    public static string getDateFormat()
    {
        // "o" is the .NET round-trip format, so dates keep their offset and fractional seconds
        // when stored and read back.
        return "o";
    }

    // user can play 1 timed rabbit level per day.  this controls that option.
    public static bool nextTimedLevelAvailable { get { return getTimedLevelNextTime(zCurrentUser.instance) < AppTime.Now; } }
    
    public static DateTime getTimedLevelNextTime(ICurrentUser user)
    {
        // A level never completed gives DateTime.MinValue, which is earlier than now, so
        // nextTimedLevelAvailable is true. Otherwise the wait comes from TimedLevelWaitHours:
        // completion at 08:00 with 24 hours gives 08:00 the next day.
        DateTime nextTime = DateTime.MinValue;
        
        DateTime lastDailyRewardDateTime = user.getDate("LastTimedLevelCompletedDate", "yyyy-MM-ddTHH:mm:ssK", DateTime.MinValue, UserDataStore.LocalAndServer);
        if (lastDailyRewardDateTime.CompareTo(DateTime.MinValue) != 0)
        {
            nextTime = lastDailyRewardDateTime.AddHours(Config.getValue<float>("TimedLevelWaitHours", 24.0f));
        }
        
        return nextTime;
    }
    
    // gift type to key name in DB/Parse object, conversion function.
    public static string getKeyForGiftType(GiftTypes giftType)
    {
        // Returns the enum name unchanged, for example Coins; getGiftType matches such names
        // without regard to case.
        return giftType.ToString();
    }
    
    public static string getGiftString(GiftTypes giftType, int nQuantity)
    {
        // A quantity above 1 gives the localized plural for lives, or the enum name plus s for any
        // other type, for example PowerupTileclears. A quantity of 1 or less returns the singular
        // life string whatever the type.
        if(nQuantity > 1)
        {
            if (giftType == GiftTypes.life)
            {
                return PetsLocalization.Get( "strings", "#Lives" );
            }
            else
            {
                return string.Format("{0}s", giftType.ToString());
            }
        }
        else
        {
            return PetsLocalization.Get( "strings", "#Life" );
        }
    }

    ////////////////////////////////////////////
    // Level Lock Code
    public static int getNextLevelSet()
    {
        // With nothing unlocked this is -1 + 1 = 0.
        return getLastUnlockedLevelSet() + 1;
    }

    public static int getLastUnlockedLevelSet() // 0 based index
    {
        // The index is 0-based, and -1 means no level set is unlocked.
        return zCurrentUser.instance.getInt("UnlockedLevelSet", -1);
    }

    public static bool isLevelSetUnlocked(int nLevelSet)
    {
        // initLevelSetLock runs first, so set 0 is unlocked before the comparison. Set 0 always
        // counts as unlocked, and so does any negative index. For a later set, Chapters[n - 1] is
        // checked: if that chapter has no viral gate and the set is the very next one, it is
        // unlocked now, which raises UnlockLevelsEvent and clears the gate gifts. Example: with 2
        // unlocked, asking for 3 with an ungated chapter returns true, while asking for 4 returns
        // false.
        initLevelSetLock();
        bool bRetVal = getLastUnlockedLevelSet() >= nLevelSet;
        if (nLevelSet == 0)
        {
            return true;
        }
        else
        {
            ChapterRuntime chapterRuntime = null;
            if (nLevelSet > 0)
            {
                IPlayerProgress playerProgressRuntime = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
                chapterRuntime = playerProgressRuntime.Chapters[nLevelSet - 1];
            }

            if (!bRetVal && chapterRuntime != null && chapterRuntime.HasViralGate == false && getLastUnlockedLevelSet() == nLevelSet - 1)
            {
                unlockLevelSet(nLevelSet, true);
                bRetVal = true;
            }
        }
        return bRetVal;
    }

    public static void clearViralGateGiftsAndQuests()
    {
        // Empties the stored gate gifts; unlockLevelSet calls this on a first-time unlock.
        ZUserKeys.SetString("UnlockedLevelSetGifts", string.Empty);
    }

    public static bool completeNextQuest(string sQuestMethod, bool bSetTimer)
    {
        IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();

        // Completes the active viral gate with sQuestMethod as the method name and reports whether
        // such a gate existed.
        ChapterRuntime gateChapter = playerProgress.GetCurrentActiveViralGateChapter();
        if (gateChapter != null)
        {
            Log.Info("completeNextQuest", "Chapter Index: " + gateChapter.ChapterIndex);
            gateChapter.CompleteGate(sQuestMethod);
            return true;
        }
        return false;
    }

    public static void unlockLevelSet(int nLevelSet, bool bFirstTimeUnlock = false)
    {
        // Unlocks only move forward: with 3 unlocked, a request for 2 or 3 does nothing. A real
        // change stores the new index, raises UnlockLevelsEvent and, on a first-time unlock,
        // clears the gate gifts.
        var currentLevelSet = zCurrentUser.instance.getInt("UnlockedLevelSet", -1);
        if (nLevelSet > currentLevelSet)
        {
            Log.Info("unlockLevelSet", "unlocking level set {0} first time {1}", nLevelSet, bFirstTimeUnlock);

            zCurrentUser.instance.setInt("UnlockedLevelSet", nLevelSet);

            var args = new UnlockLevelsEvent();
            ZEventSystem.Raise(args);

            if (bFirstTimeUnlock)
            {
                clearViralGateGiftsAndQuests();
            }
        }
    }

    ////////////////////////////////////////////

    ////////////////////////////////////////////
    // Viral Level Locking (Gifts) Code
    public static List<string> getUnlockLevelSetGifters(int nLevelSet)
    {
        // Only the next locked set has gifters. Any other index returns null, and so does a
        // missing dictionary; otherwise the result is the dictionary's keys.
        if (nLevelSet != getNextLevelSet()) return null;

        Dictionary<string, object> gifts = zCurrentUser.instance.getDictionary("UnlockedLevelSetGifts");

        return gifts == null ? null : new List<string>(gifts.Keys);
    }
    ////////////////////////////////////////////

    private static int setMax(ref Dictionary<string, object> resultDictionary, Dictionary<string, object> fromDictionary, string sKey)
    {
        // Both dictionaries must contain sKey, or the indexer throws. The larger integer wins and
        // its raw object is copied across; for example, a result value of 3 and a from value of 5
        // copies the 5.
        int nResultVal = zUser.getInt(resultDictionary[sKey]);
        int nFromVal = zUser.getInt(fromDictionary[sKey]);
        
        if (nFromVal > nResultVal)
        {
            resultDictionary[sKey] = fromDictionary[sKey];
            return nFromVal;
        }
        return nResultVal;
    }

    private static void mergeListInt(ref zUser localUser, zUser fromUser, string sKey)
    {
        // A union that keeps the local order and appends new values: local [1, 2] and from [2, 3]
        // give [1, 2, 3]. A missing list counts as empty.
        List<int> localList = localUser.getListInt(sKey) ?? new List<int>();
        List<int> fromList = fromUser.getListInt(sKey) ?? new List<int>();
        
        for (int i = 0; i < fromList.Count; ++i)
        {
            if (!localList.Contains(fromList[i]))
            {
                localList.Add(fromList[i]);
            }
        }
        
        localUser.setListInt(sKey, localList);
    }
    
    private static void mergeListString(ref zUser localUser, zUser fromUser, string sKey, UserDataStore eUserStore = UserDataStore.Local)
    {
        // The same union as mergeListInt, applied to strings and written to the given store (local
        // by default).
        List<string> localList = localUser.getListString(sKey) ?? new List<string>();
        List<string> fromList = fromUser.getListString(sKey) ?? new List<string>();
        
        for (int i = 0; i < fromList.Count; ++i)
        {
            if (!localList.Contains(fromList[i]))
            {
                localList.Add(fromList[i]);
            }
        }
        
        localUser.setListString(sKey, localList, eUserStore);
    }

    private static int setMax(ref zUser localUser, zUser fromUser, string sKey)
    {
        int nResultVal = localUser.getInt(sKey);
        int nFromVal = fromUser.getInt(sKey);
        // The maximum is written back even when local already had it; for example, local 4 and
        // from 7 store 7.
        int nFinalVal = Mathf.Max(nResultVal, nFromVal);

        localUser.setInt(sKey, nFinalVal);
		return nFinalVal;
    }

    public static bool isSpender()
    {
        // Needs spending strictly above zero; the 0.02 that acceptGift sets for a NoAds gift
        // counts.
        return zCurrentUser.instance.totalSpent > 0.0f;
    }
    
    void OnSaveToParse(bool bResult)
    {
        // Raised for every save result, success or not.
        ZEventSystem.Raise(new UIConnectorUpdateEvent());
    }
    
    private void updateUserDataFromParse(zUser fromParse, zUser localUser)
    {
        // Merges the fromParse user into localUser key by key, with a separate rule for each key.
        // Most keys keep the larger count or the later date, and some also write the agreed value
        // back into fromParse.
        string sLocalSynergyID = localUser.getString("SynergyID");
        string sFromParseSynergyID = fromParse.getString("SynergyID");

        // A local editor placeholder ID is replaced by the fromParse ID when that ID is non-empty.
        // If only fromParse holds the placeholder, the local ID is kept.
        if (sLocalSynergyID == UserProgress.SYNERGY_ID_EDITOR)
        {
            if (sFromParseSynergyID != string.Empty)
            {
                localUser.setString("SynergyID", sFromParseSynergyID);
            }
            else
            {
                localUser.setString("SynergyID", sLocalSynergyID);
            }
        }

        if (sFromParseSynergyID == UserProgress.SYNERGY_ID_EDITOR && sLocalSynergyID != UserProgress.SYNERGY_ID_EDITOR)
        {
            localUser.setString("SynergyID", sLocalSynergyID);
        }

        PlayerStateDTO localState = localUser.GetPlayerStateDTO();
        PlayerStateDTO fromState = fromParse.GetPlayerStateDTO();
        // PlayerProgressTools merges the level progress, and the result is written back into the
        // local player state object.
        localState.PlayerProgress = PlayerProgressTools.MergePlayerProgress(localState.PlayerProgress, fromState.PlayerProgress);

        var maxSeenCounts = new List<int>();
        // Pet seen counts take the greater value per entry, collected into a new list.
        MergeUserGameState.MergeOnGreaterValue(localUser.GetPetSeenCounts(), fromParse.GetPetSeenCounts(), maxSeenCounts);
        localUser.SetPetSeenCounts(maxSeenCounts);

        mergeListString(ref localUser, fromParse, "CollectedMapRewards", UserDataStore.LocalAndServer);

        // coin counts are equal between them
        int fromParseCoinsEarned = zCurrentUser.instance.getInt("CoinsEarned", 0, UserDataStore.Local);
        int fromParseCoinsSpent = zCurrentUser.instance.getInt("CoinsSpent", 0, UserDataStore.Local);
        zCurrentUser.instance.setInt("CoinsEarned", fromParseCoinsEarned, UserDataStore.LocalAndServer);
        zCurrentUser.instance.setInt("CoinsSpent", fromParseCoinsSpent, UserDataStore.LocalAndServer);

        // max the progress since we don't care about the last date the user unlocked a new level for autosync merging
        int nLocalUnlock = localUser.getInt("UnlockedLevelSet", -1);
        int nParseUnlock = fromParse.getInt("UnlockedLevelSet", -1);
		setMax(ref localUser, fromParse, "UnlockedLevelSet");
        
        // if the unlocked levels weren't the same, let the larger unlocked level win.
        
        if (nLocalUnlock > nParseUnlock)
        {
            // When local is ahead it keeps its own gifts; when fromParse is ahead, fromParse's
            // gifts are taken.
            localUser.setString("UnlockedLevelSetGifts", localUser.getString("UnlockedLevelSetGifts"));
        }
        else if (nLocalUnlock < nParseUnlock)
        {
            localUser.setString("UnlockedLevelSetGifts", fromParse.getString("UnlockedLevelSetGifts"));
        }
        else
        {
            // levels are the same, we need to merge our gifts
            var from = fromParse.getDictionary("UnlockedLevelSetGifts", UserDataStore.LocalAndServer);
            // With equal sets the gifter keys are joined, and the local value wins on a shared
            // key. With no fromParse dictionary, the local one is written back unchanged, even if
            // it is null.
            var current = localUser.getDictionary("UnlockedLevelSetGifts", UserDataStore.LocalAndServer);
            
            if (from != null)
            {
                if (current == null)
                {
                    current = from;
                }
                else
                {
                    foreach (KeyValuePair<string, object> pair in from)
                    {
                        if (!current.ContainsKey(pair.Key))
                        {
                            current.Add(pair.Key, pair.Value);
                        }
                    }
                }
            }
            
            localUser.setDictionary("UnlockedLevelSetGifts", current);
        }

        // The later date wins; a missing date reads as DateTime.MinValue, so any real date beats
        // it.
        DateTime dtParseHistory = fromParse.getDate("LastCompletedNewLevelDate", getDateFormat(), DateTime.MinValue);
        DateTime dtUserHistory = localUser.getDate("LastCompletedNewLevelDate", getDateFormat(), DateTime.MinValue);
        DateTime dtNewestHistory = dtUserHistory > dtParseHistory ? dtUserHistory : dtParseHistory;

        localUser.setDate("LastCompletedNewLevelDate", dtNewestHistory, getDateFormat());

        float fLocalTime = localUser.totalSpent;
        float fParseTime = fromParse.totalSpent;
        // totalSpent keeps the larger of the two sides.
        localUser.totalSpent = Mathf.Max(fLocalTime, fParseTime);
        
        // For each daily timestamp present on either side, the later date is written to both
        // users, so both copies agree.
        if (localUser.hasKey("LastCollectDailyCoinBonusDate") || fromParse.hasKey("LastCollectDailyCoinBonusDate"))
        {
            DateTime dtUserLastDailyRewardPrizeCollectedDateTime = localUser.getDate("LastCollectDailyCoinBonusDate", "yyyy-MM-ddTHH:mm:ssK", DateTime.MinValue);
            DateTime dtParseLastDailyRewardPrizeCollectedDateTime = fromParse.getDate("LastCollectDailyCoinBonusDate", "yyyy-MM-ddTHH:mm:ssK", DateTime.MinValue);
            dtNewestHistory = dtUserLastDailyRewardPrizeCollectedDateTime > dtParseLastDailyRewardPrizeCollectedDateTime ? dtUserLastDailyRewardPrizeCollectedDateTime : dtParseLastDailyRewardPrizeCollectedDateTime;

            localUser.setDate("LastCollectDailyCoinBonusDate", dtNewestHistory, "yyyy-MM-ddTHH:mm:ssK");
            fromParse.setDate("LastCollectDailyCoinBonusDate", dtNewestHistory, "yyyy-MM-ddTHH:mm:ssK");
        }
        
        if (localUser.hasKey("LastCollectDailyRewardsDate") || fromParse.hasKey("LastCollectDailyRewardsDate"))
        {
            DateTime dtUserLastDailyRewardPrizeCollectedDateTime = localUser.getDate("LastCollectDailyRewardsDate", "yyyy-MM-ddTHH:mm:ssK", DateTime.MinValue);
            DateTime dtParseLastDailyRewardPrizeCollectedDateTime = fromParse.getDate("LastCollectDailyRewardsDate", "yyyy-MM-ddTHH:mm:ssK", DateTime.MinValue);
            dtNewestHistory = dtUserLastDailyRewardPrizeCollectedDateTime > dtParseLastDailyRewardPrizeCollectedDateTime ? dtUserLastDailyRewardPrizeCollectedDateTime : dtParseLastDailyRewardPrizeCollectedDateTime;

            localUser.setDate("LastCollectDailyRewardsDate", dtNewestHistory, "yyyy-MM-ddTHH:mm:ssK");
            fromParse.setDate("LastCollectDailyRewardsDate", dtNewestHistory, "yyyy-MM-ddTHH:mm:ssK");
        }

        if (localUser.hasKey("LastRetrievedAppRequests") || fromParse.hasKey("LastRetrievedAppRequests"))
        {
            DateTime dtUserLastAppRequestsRetrieved = localUser.getDate("LastRetrievedAppRequests", "yyyy-MM-ddTHH:mm:ssK", DateTime.MinValue);
            DateTime dtParseLastAppRequestsRetrieved = fromParse.getDate("LastRetrievedAppRequests", "yyyy-MM-ddTHH:mm:ssK", DateTime.MinValue);
            dtNewestHistory = dtUserLastAppRequestsRetrieved > dtParseLastAppRequestsRetrieved ? dtUserLastAppRequestsRetrieved : dtParseLastAppRequestsRetrieved;

            localUser.setDate("LastRetrievedAppRequests", dtNewestHistory, "yyyy-MM-ddTHH:mm:ssK");
            fromParse.setDate("LastRetrievedAppRequests", dtNewestHistory, "yyyy-MM-ddTHH:mm:ssK");
        }


        if (localUser.hasKey("LastConsecutiveDayLoginRewardDate") || fromParse.hasKey("LastConsecutiveDayLoginRewardDate"))
        {
            // The later reward date wins, and the streak length comes from the same side; on a tie
            // the local streak is kept. Example: local yesterday with 4 days against fromParse two
            // days ago with 6 days gives yesterday and 4. The treasures collected take the larger
            // value on their own.
            DateTime dtUserConsLoginCompletedDateTime = TimeUtils.ParseDateTime(localUser.getString("LastConsecutiveDayLoginRewardDate"), DateTime.MinValue);
            DateTime dtParseConsLoginCompletedDateTime = TimeUtils.ParseDateTime(fromParse.getString("LastConsecutiveDayLoginRewardDate"), DateTime.MinValue);
            DateTime dtFinalConsLoginCompletedDateTime = dtUserConsLoginCompletedDateTime > dtParseConsLoginCompletedDateTime ? dtUserConsLoginCompletedDateTime : dtParseConsLoginCompletedDateTime;
            string sFinalString = TimeUtils.DateTimeToString(dtFinalConsLoginCompletedDateTime);
            localUser.setString("LastConsecutiveDayLoginRewardDate", sFinalString);
            fromParse.setString("LastConsecutiveDayLoginRewardDate", sFinalString);
            bool bLocalStreakSelected = dtFinalConsLoginCompletedDateTime == dtUserConsLoginCompletedDateTime;
            int nFinalConsecutiveLoginDays = bLocalStreakSelected ? localUser.getInt("ConsecutiveLoginDays", 0) : fromParse.getInt("ConsecutiveLoginDays", 0);
            localUser.setInt("ConsecutiveLoginDays", nFinalConsecutiveLoginDays);
            fromParse.setInt("ConsecutiveLoginDays", nFinalConsecutiveLoginDays);

            int nMaxRewardTreasures = Mathf.Max(localUser.getInt("DailyRewardTreasuresCollected", 0), fromParse.getInt("DailyRewardTreasuresCollected", 0));
            localUser.setInt("DailyRewardTreasuresCollected", nMaxRewardTreasures);
            fromParse.setInt("DailyRewardTreasuresCollected", nMaxRewardTreasures);
        }

        if (localUser.hasKey("FirstBootDate") || fromParse.hasKey("FirstBootDate"))
        {
            // The earliest real first-boot date wins. A missing date defaults to MaxValue, and any
            // year before 2014 is also turned into MaxValue. If both sides end up as MaxValue, the
            // year 9999 fails the 2014 to 2100 range check and nothing is written.
            DateTime dtUserFirstBootDate = localUser.getDate("FirstBootDate", "yyyy-MM-ddTHH:mm:ssK", DateTime.MaxValue);
            if (dtUserFirstBootDate.Year < 2014)
                dtUserFirstBootDate = DateTime.MaxValue;
            DateTime dtParseFirstBootDate = fromParse.getDate("FirstBootDate", "yyyy-MM-ddTHH:mm:ssK", DateTime.MaxValue);
            if (dtParseFirstBootDate.Year < 2014)
                dtParseFirstBootDate = DateTime.MaxValue;

            DateTime dtFinalFirstBootDate = (dtUserFirstBootDate < dtParseFirstBootDate) ? dtUserFirstBootDate : dtParseFirstBootDate;

            // if the final is a non-default date, then store it.
            if (AIUtils.InRange(dtFinalFirstBootDate.Year, 2014, 2100))
            {
                localUser.setDate("FirstBootDate", dtFinalFirstBootDate, "yyyy-MM-ddTHH:mm:ssK");
                fromParse.setDate("FirstBootDate", dtFinalFirstBootDate, "yyyy-MM-ddTHH:mm:ssK");
            }
        }
        
        // On both sides, a start date more than a day in the future is pulled back to now before
        // the comparison.
        FixupGoldenHeartStartDate(localUser);
        FixupGoldenHeartStartDate(fromParse);
        
        string sUserStartDateStr = localUser.getString(PlayerProgress.SYNCED_GOLDEN_HEART_START_DATE_KEY);
        string sParseStartDateStr = fromParse.getString(PlayerProgress.SYNCED_GOLDEN_HEART_START_DATE_KEY);
        
        int nUserDurationHours = localUser.getInt(PlayerProgress.SYNCED_GOLDEN_HEART_DURATION_HOURS_KEY, 0);
        int nParseDurationHours = fromParse.getInt(PlayerProgress.SYNCED_GOLDEN_HEART_DURATION_HOURS_KEY, 0);
        
        // Find the furthest out end date and use those values for start date and duration.
        if (!string.IsNullOrEmpty(sUserStartDateStr) && !string.IsNullOrEmpty(sParseStartDateStr))
        {
            // When both sides have a start, the side with the later projected end supplies both
            // its start and its duration. If the ends are equal, the longer duration wins, and
            // fromParse wins a full tie. A start that cannot be parsed reads as DateTime.MinValue.
            // With only one start present, that side's start and duration are taken; with none,
            // nothing changes.
            DateTime dtUserStartDate = TimeUtils.ParseDateTime(sUserStartDateStr, DateTime.MinValue);
            DateTime dtParseStartDate = TimeUtils.ParseDateTime(sParseStartDateStr, DateTime.MinValue);
            
            DateTime dtUserEndDate = dtUserStartDate.AddDays(nUserDurationHours);
            DateTime dtParseEndDate = dtParseStartDate.AddDays(nParseDurationHours);
            
            if (dtUserEndDate > dtParseEndDate)
            {
                localUser.setString(PlayerProgress.SYNCED_GOLDEN_HEART_START_DATE_KEY, sUserStartDateStr);
                localUser.setInt(PlayerProgress.SYNCED_GOLDEN_HEART_DURATION_HOURS_KEY, nUserDurationHours);
            }
            else if (dtParseEndDate > dtUserEndDate) 
            {
                localUser.setString(PlayerProgress.SYNCED_GOLDEN_HEART_START_DATE_KEY, sParseStartDateStr);
                localUser.setInt(PlayerProgress.SYNCED_GOLDEN_HEART_DURATION_HOURS_KEY, nParseDurationHours);
            }
            else // Ends are equal, take the longest duration
            {
                if (nUserDurationHours > nParseDurationHours) 
                {
                    localUser.setString(PlayerProgress.SYNCED_GOLDEN_HEART_START_DATE_KEY, sUserStartDateStr);
                    localUser.setInt(PlayerProgress.SYNCED_GOLDEN_HEART_DURATION_HOURS_KEY, nUserDurationHours);
                }
                else 
                {
                    localUser.setString(PlayerProgress.SYNCED_GOLDEN_HEART_START_DATE_KEY, sParseStartDateStr);
                    localUser.setInt(PlayerProgress.SYNCED_GOLDEN_HEART_DURATION_HOURS_KEY, nParseDurationHours);
                }
            }
        }
        else if (!string.IsNullOrEmpty(sUserStartDateStr))
        {
            localUser.setString(PlayerProgress.SYNCED_GOLDEN_HEART_START_DATE_KEY, sUserStartDateStr);
            localUser.setInt(PlayerProgress.SYNCED_GOLDEN_HEART_DURATION_HOURS_KEY, nUserDurationHours);
        }
        else if (!string.IsNullOrEmpty(sParseStartDateStr))
        {
            localUser.setString(PlayerProgress.SYNCED_GOLDEN_HEART_START_DATE_KEY, sParseStartDateStr);
            localUser.setInt(PlayerProgress.SYNCED_GOLDEN_HEART_DURATION_HOURS_KEY, nParseDurationHours);
        }

        int nLocalMask = localUser.getInt("GoldenHeartPropertyMask");
        int nParseMask = fromParse.getInt("GoldenHeartPropertyMask");
        // A bitwise OR keeps every property flag set on either side; for example, 1 | 4 = 5.
        int nFinalMask = nLocalMask | nParseMask;
        localUser.setInt("GoldenHeartPropertyMask", nFinalMask);

        // The invite count keeps the larger side.
        setMax(ref localUser, fromParse, "InvitedFriendsCount");
        
        float fParseTotalSpent, fUserTotalSpent;
        // A failed parse leaves 0. The larger value is stored with two decimals, so 4.5 becomes
        // 4.50.
        float.TryParse(fromParse.getString("TotalSpent", "0"), out fParseTotalSpent);
        float.TryParse(localUser.getString("TotalSpent", "0"), out fUserTotalSpent);
        float fFinalTotalSpent = Mathf.Max(fUserTotalSpent, fParseTotalSpent);
        localUser.setString("TotalSpent", fFinalTotalSpent.ToString("0.00"));

        int nParseIAPCount = fromParse.getInt("IAPCount", 0);
        int nUserIAPCount = localUser.getInt("IAPCount", 0);        
        int nFinalIAPCount = Mathf.Max(nUserIAPCount, nParseIAPCount);
        
        // Positive spending with no recorded purchase on either side sets IAPCount to 1; otherwise
        // IAPCount stays as stored locally.
        if (fFinalTotalSpent > 0 && nFinalIAPCount <= 0)
        {
            localUser.setInt("IAPCount", 1);
        }

        // The session count keeps the larger side, and the last user request time keeps the later
        // timestamp.
        setMax(ref localUser, fromParse, "NumGameSessions");

        TakeMostRecentTime(localUser, fromParse, "UTCDateTimeOfLastUserRequest");
    }

    void TakeMostRecentTime(zUser user, zUser fromParse, string sKey)
    {
        // Keeps the original string of whichever side is later, without reformatting it. A side
        // that cannot be parsed reads as now, so it beats any earlier time. If only one side is
        // present it is copied; if neither is, the key is left untouched.
        string sLocalTimestampStr = user.getString(sKey);
        bool bHasLocalTimestampStr = !string.IsNullOrEmpty(sLocalTimestampStr);
        string sParseTimestampStr = fromParse.getString(sKey);
        bool bHasParseTimestampStr = !string.IsNullOrEmpty(sParseTimestampStr);
        DateTime now = AppTime.Now;
        string sFinalUserTimestampStr = string.Empty;
        if (bHasLocalTimestampStr && bHasParseTimestampStr)
        {
            DateTime dtLocalTimestamp = TimeUtils.ParseDateTime(sLocalTimestampStr, now);
            DateTime dtParseTimestamp = TimeUtils.ParseDateTime(sParseTimestampStr, now);
            sFinalUserTimestampStr = (dtLocalTimestamp > dtParseTimestamp) ? sLocalTimestampStr : sParseTimestampStr;
        }
        else if(bHasLocalTimestampStr && !bHasParseTimestampStr)
        {
            sFinalUserTimestampStr = sLocalTimestampStr;
        }
        else if(!bHasLocalTimestampStr && bHasParseTimestampStr)
        {
            sFinalUserTimestampStr = sParseTimestampStr;
        }
        else
        {
            return;
        }
        user.setString(sKey, sFinalUserTimestampStr);
    }
    
    void FixupGoldenHeartStartDate(zUser user)
    {
        // Acts only on a non-empty start. With the config flag on (true by default), a start more
        // than one day ahead of now, such as three days ahead, is reset to now. A start that
        // cannot be parsed reads as now and is left as it is.
        string sStartDateStr = user.getString(PlayerProgress.SYNCED_GOLDEN_HEART_START_DATE_KEY);
        
        if (!string.IsNullOrEmpty(sStartDateStr))
        {
            DateTime startDate = TimeUtils.ParseDateTime(sStartDateStr, AppTime.Now);
            if (Config.getValue<bool>(PlayerProgress.RESET_GOLDEN_HEART_START_DATE_IF_IN_THE_FUTURE_KEY, true))
            {
                DateTime now = AppTime.Now;
                if (startDate > now.AddDays(1))
                {
                    user.setString(PlayerProgress.SYNCED_GOLDEN_HEART_START_DATE_KEY, TimeUtils.DateTimeToString(now));
                }
            }
        }
    }

    public static void GiveRewards(IEnumerable<string> rewards, string source, bool silent)
    {
        // Every string is parsed into a RewardItem before anything is awarded. Coin rewards start
        // a wallet coroutine on the coroutine manager without waiting for it; other rewards are
        // accepted at once as rewards. Unless silent is set, doobers for every item, coins
        // included, start afterwards and may appear before a coin award finishes.
        var rewardItems = new List<RewardItem>();

        foreach (var reward in rewards)
        {
            rewardItems.Add(new RewardItem(reward));
        }

        foreach (RewardItem rewardItem in rewardItems)
        {
            if (rewardItem.m_GiftType == GiftTypes.Coins)
            {
                CAsyncOperationResult result = new CAsyncOperationResult();
                ICoroutineManager coroutineMgr = SubsystemContainerSingleton<GameSystems>.Get<ICoroutineManager>();
                coroutineMgr.StartCoroutine(AcceptGiftCoinsAsync(result, rewardItem.m_ItemId, true, source));
            }
            else
            {
                acceptGift(rewardItem.m_GiftType, rewardItem.m_Quantity, true, source);
            }
        }

        if (silent == false)
        {
            ICoroutineManager oCoroutineMgr = SubsystemContainerSingleton<GameSystems>.Get<ICoroutineManager>();
            oCoroutineMgr.StartCoroutine(SpawnDoobers(rewardItems));
        }

    }

    private static IEnumerator SpawnDoobers(List<RewardItem> rewardItems)
    {
        // The UI manager is fetched on each step; if it is gone, the remaining doobers are
        // dropped. Only launched doobers add the pause, so three launched doobers start at 0, 0.5
        // and 1.0 seconds.
        for (int i = 0; i < rewardItems.Count; i++)
        {
            IUIGlobal oUIGlobalMgr = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
            if (oUIGlobalMgr == null)
                yield break;

            var rewardItem = rewardItems[i];
            var doober = oUIGlobalMgr.CreateDoober(rewardItem.m_GiftType, rewardItem.m_Quantity);
            if (doober != null)
            {
                doober.Launch(DooberBehavior.Single);
                yield return new WaitForSeconds(kDooberSpawnInterval);
            }
        }
    }

    /// <summary>
    /// BaseLives defaults to 5 when config lacks the key; MaxLives has the same value.
    /// </summary>
    public static int BaseLives { get { return Config.getValue<int>("BaseLives", 5); } }
    public static int MaxLives { get { return BaseLives; } }

    /// <summary>
    /// The promotion bonus is held only in memory, while the gift bonus below is stored in user
    /// prefs.
    /// </summary>
    public static int CoinStorePromotionBonusPercentage { get; set; }
    public static int CoinStoreGiftBonusPercentage { 
        private set
        {
            // Any value is stored, but only a positive one stamps an expiry one day from now in
            // round-trip format.
            ZUserKeys.SetInt("CoinStoreBonusPercentage", value);
            if (value > 0)
            {
                ZUserKeys.SetDate("CoinStoreBonusExpireDate", AppTime.Now.AddDays(1), "o");
            }
        }
        get
        {
            // A positive bonus past its expiry is reset to 0 when read. Example: 20 set at 10:00
            // reads 20 until 10:00 the next day, then 0. A missing expiry reads as
            // DateTime.MinValue, which counts as expired.
            var giftPercentage = ZUserKeys.GetInt("CoinStoreBonusPercentage", 0);
            if (giftPercentage > 0)
            {
                DateTime expireDate = ZUserKeys.GetDate("CoinStoreBonusExpireDate", DateTime.MinValue);
                if (AppTime.Now > expireDate)
                {
                    CoinStoreGiftBonusPercentage = 0;
                    return 0;
                }
            }
            return giftPercentage;
        }
    }
    public static int CoinStoreBonusPercentage {
        // The larger of the two bonuses applies; they are not added together, so a gift of 20 and
        // a promotion of 10 give 20.
        get { return Math.Max(CoinStoreGiftBonusPercentage, CoinStorePromotionBonusPercentage); }
    }

    public static bool PlatformHasIncentivizedInvites()
    {
        return true;
    }

    public static int GetNumInvitesNeededForIncentivedCoins()
    {
        // Config-backed invite reward settings; the defaults are 10 invites and 50 coins.
        return Config.getValue<int>("NumInvitesNeededForIncentivizedCoins", 10);
    }

    public static int GetNumCoinsForIncentivizedInvites()
    {
        return Config.getValue<int>("NumCoinsForIncentivizedInvites", 50);
    }

    public static string GetIncentivizedInviteAnalyticsSource()
    {
        return "InviteReward";
    }
    
    public static int GetNumCoinsForEnablingLocalNotifications()
    {
        // Defaults to 10 coins when the config key is absent.
        return Config.getValue<int>("IncentivizedEnableLocalNotificationsReward", 10);
    }
}
