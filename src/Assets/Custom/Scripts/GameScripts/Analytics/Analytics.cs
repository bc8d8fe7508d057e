/*
 * Forwards gameplay telemetry to a native tracking component and owns the player's customer ID.
 * Initialize must run first: it fetches the component, disables it when a kill switch is present,
 * and sends any round-end event that was saved locally by an earlier session. Callers get an
 * AnalyticsEventData from the static CreateEventData, which returns null when tracking is off,
 * fill it in, and pass it to LogEvent. Telemetry opt-in is stored in the current user's data and
 * is checked together with the component's own enabled flag. The static helpers in the Synergy
 * Keys region build category strings and key/value lists and route them to LogEventUP on the
 * registered IAnalytics instance.
 */
using UnityEngine;
using MiniJSON;

using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using leash.game.progress;
using leash.core.subsystems;
using leash.core.analytics;
using leash.core.iap;
using leash.core.logging;
using leash.core.config.model;
using leash.core.killswitches;
using leash.game.util;


namespace leash.game.analytics
{
    public class AnalyticsReadyEvent : ZGameEvent
    {

    }

    public class AnalyticsEvent : ZGameEvent
    {
        /// <summary>
        /// Kinds of request an AnalyticsEvent carries; the constructor that takes an SOList always
        /// sets postEvent.
        /// </summary>
        public enum eActions
        {
            init,
            postEvent,
            setCustomerID,
            sendQueued,
        };
        public AnalyticsEvent(AnalyticsEvent.eActions action) { this.action = action; }
        public AnalyticsEvent(SOList soList) { action = eActions.postEvent; this.soList = soList; }
        public eActions action { get; private set; }
        public SOList soList { get; private set; }
    }

    /// <summary>
    /// Implements both the subsystem lifecycle (Initialize, GetDependencies, Shutdown) and
    /// IAnalytics; the static helpers below look up the registered IAnalytics instead of using a
    /// given instance.
    /// </summary>
    public class Analytics : ISubsystem, IAnalytics
    {
        public Analytics() { }
        private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Telemetry, "Analytics");

        /// <summary>
        /// Set only through SetCustomerID, and stays null until an ID is first built and applied.
        /// </summary>
        public string CustomerID { get; private set; }

        /// <summary>
        /// Null until Initialize runs; while it is null, LogEvent returns early and IsTracking
        /// reports false.
        /// </summary>
        NimbleBridge_Tracking m_oNimbTrackingComp { get; set; }

        public IEnumerator Initialize(SubsystemContainer container)
        {
            m_oNimbTrackingComp = NimbleBridge_Tracking.GetComponent();

            // Honor the kill switch.
            if (Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent(KillSwitch.SYNERGY))
            {
                // Disabling the component also makes IsTracking return false, so CreateEventData
                // returns no event data for the rest of the session.
                m_oNimbTrackingComp.SetEnabled(false);
            }

            // A round-end payload stored as JSON under a local key; an empty string means nothing
            // is pending.
            string pendingRoundEndDataJson = ZUserKeys.GetString(UserGameKeys.LocalKeys.PendingRoundEndEvent, string.Empty);

            if (!string.IsNullOrEmpty(pendingRoundEndDataJson))
            {
                var pendingRoundEndDataDic = Json.Deserialize(pendingRoundEndDataJson) as Dictionary<string, object>;
                if (pendingRoundEndDataDic != null)
                {
                    // Values are cast with 'as string', so any non-string value in the stored
                    // JSON, such as a number or a bool, is sent as null. This send goes straight
                    // to the component and does not check IsTracking.
                    m_oNimbTrackingComp.LogEvent("SYNERGYTRACKING::CUSTOM",
                        pendingRoundEndDataDic.ToDictionary(entry => entry.Key, entry => entry.Value as string));
                }

                // Once we've submitted the data, we can clear out the ZUserKeys we
                // were using.
                ZUserKeys.SetString(UserGameKeys.LocalKeys.PendingRoundEndEvent, string.Empty);
            }
           
            yield return InitializeResult.Success;
        }

        public Type[] GetDependencies()
        {
            //No dependencies
            return new Type[] { };
        }

        public void Shutdown()
        {

        }

        /// <summary>
        /// Recomputes the ID and logs around applying it, but only when the result differs from the
        /// current CustomerID; an unchanged ID does nothing.
        /// </summary>
        private void RebuildID()
        {
            string sBuiltCustomerID = BuildCustomerID();

            if (sBuiltCustomerID != CustomerID)
            {
                LogEventUP("Social", "Facebook", "CustomerID", "Changed",
                    new SOList { { "prev_id", CustomerID }, { "new_id", sBuiltCustomerID } });

                SetCustomerID(sBuiltCustomerID);

                LogEventUP("Social", "Facebook", "CustomerID", "JoinAccount",
                    new SOList { { "prev_id", CustomerID }, { "new_id", sBuiltCustomerID } });
            }
        }

        private string BuildCustomerID()
        {
            // Takes the first entry of the comma-separated device list, trimmed; for example ' A1
            // , B2' gives 'A1'. An empty list gives an empty string, so the code falls through to
            // the stored install ID.
            string sCustomerID = zCurrentUser.instance.getString(UserGameKeys.LocServKeys.DeviceList, string.Empty, UserDataStore.LocalAndServer).Split(',')[0].Trim();

            if (string.IsNullOrEmpty(sCustomerID))
            {
                sCustomerID = ZUserKeys.GetString(UserGameKeys.LocalKeys.InstallID, string.Empty);

                if (string.IsNullOrEmpty(sCustomerID))
                {
                    // Last resort: a new random GUID with an 'IID-' prefix, different on every
                    // call. It is stored only when SetCustomerID later writes it.
                    sCustomerID = "IID-" + System.Guid.NewGuid();
                }
            }

            return sCustomerID;
        }

        private void SetCustomerID(string sID)
        {
            CustomerID = sID;
            // This writes to the same key that BuildCustomerID reads as its fallback, so a
            // generated ID is reused on later builds while the device list stays empty.
            ZUserKeys.SetString(UserGameKeys.LocalKeys.InstallID, CustomerID);
            ZEventSystem.Raise(new AnalyticsEvent(AnalyticsEvent.eActions.setCustomerID));

            // Fire a progress dirty event as well so that Nimble will send the new CSC ID when it
            // gets a chance.
            ZEventSystem.Raise(new UserProgressUpdatedEvent());
        }

        /// <summary>
        /// Tracking needs both the user's opt-in flag, which defaults to true when unset, and an
        /// enabled tracking component. A missing current user or a missing component counts as not
        /// tracking.
        /// </summary>
        public bool IsTracking()
        {
            bool bIsTracking = true;

            bIsTracking &= ((zCurrentUser.instance != null) && zCurrentUser.instance.getBool(UserGameKeys.LocalKeys.TelemetryEnabled, true, UserDataStore.LocalAndServer));

            // If we're not tracking according to ZUserKeys, don't bother checking Synergy go ahead and return early.
            if (bIsTracking)
            {
                bIsTracking &= ((m_oNimbTrackingComp != null) && m_oNimbTrackingComp.IsEnabled());
            }
            
            return bIsTracking; 
        }

        public void ToggleTelemetry()
        {
            bool bTelemenetryEnabled = !zCurrentUser.instance.getBool(UserGameKeys.LocalKeys.TelemetryEnabled, true, UserDataStore.LocalAndServer);
            // Track that the player opt'ed out, before actually opting them out.
            if (!bTelemenetryEnabled)
            {
                // At this point the stored flag and the component are still enabled, so IsTracking
                // passes and the opt-out event can still be created and sent. Moving this after
                // SetEnabled(false) would mean the event is never sent.
                AnalyticsEventData oEventData = CreateEventData(SynergyTrackingEventType.EVT_USER_TRACKING_OPTOUT);
                if (oEventData != null)
                {
                    LogEvent(oEventData);
                }
            }
            s_Log.Info("ToggleTelemetry", "Telemetry enabled set to {0}", bTelemenetryEnabled.ToString());
            m_oNimbTrackingComp.SetEnabled(bTelemenetryEnabled);

            // Toggle Pets counterpart.
            zCurrentUser.instance.setBool(UserGameKeys.LocalKeys.TelemetryEnabled, bTelemenetryEnabled, UserDataStore.LocalAndServer);
        }

        public static AnalyticsEventData CreateEventData(SynergyTrackingEventType eEventType)
        {
            return CreateEventData((int)eEventType);
        }

        /// <summary>
        /// This is static, so it queries the registered IAnalytics and not an instance. It returns
        /// null when tracking is off, so every caller must check for null. The numeric ID becomes
        /// the eventType string; for example 42 becomes "42".
        /// </summary>
        public static AnalyticsEventData CreateEventData(int eventID)
        {
            IAnalytics analyticsIfc = SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>();
            
            // Check if we are tracking before we go too far arranging data for telemetry.
            if (!analyticsIfc.IsTracking())
            {
                return null;
            }

            return new AnalyticsEventData(eventID.ToString());
        }

        public void LogEventUP(string st1, string st2, string st3, string n, SOList soList = null)
        {
        }

        /// <summary>
        /// Sends the fixed type name and the data dictionary to the component, and does nothing
        /// before Initialize has set the component. It does not recheck IsTracking and relies on
        /// CreateEventData having done so.
        /// </summary>
        public void LogEvent(AnalyticsEventData oEventData)
        {
            if (m_oNimbTrackingComp == null)
            {
                return;
            }

            EmitDebugTelemetry(oEventData);

            m_oNimbTrackingComp.LogEvent(oEventData.m_sEventType, oEventData.m_oDataDictionary);
        }

        /// <summary>
        /// Calls to this method are removed unless the DEBUG_TELEMETRY symbol is defined, so the
        /// extra logging costs nothing in other builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_TELEMETRY")]
        private void EmitDebugTelemetry(AnalyticsEventData oEventData)
        {
            s_Log.Data("event", oEventData.m_oDataDictionary).Info("LogEvent", string.Empty);
        }

        public void LogEventUP(SOList data)
        {
        }

        //--------------------------------------------------------------------------------
        // Utility
        //--------------------------------------------------------------------------------

        public static void LogErrorTelemetryEvent(string errorTitle, string errorDescription)
        {
            // Reports the level after the last completed one; for example, a last completed index
            // of 4 gives 5.
            int levelID = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().GetLastCompletedLevelIndex() + 1;

            AnalyticsEventData eventData = CreateEventData(SynergyTrackingEventType.EVT_GAME_ERROR_GAMEPLAY);
            if (eventData != null)
            {
                // Each Add takes the next number, so the three pairs go under keyType01 to
                // keyType03 and keyValue01 to keyValue03, even though the first two share a key
                // type.
                eventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, errorTitle);
                eventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, errorDescription);
                eventData.Add(SynergyTrackingEventKey.EVT_KEYTYPE_USER_LEVEL_DATA, levelID.ToString());
                SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().LogEvent(eventData);
            }
        }

        #region Synergy Keys

        private const string s_ClickInfo = "info";

        public static void Click(string sItem, string sInfo = "")
        {
            SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().LogEventUP("Engagement", "Click", string.Empty, sItem, new SOList { { s_ClickInfo, sInfo } });
        }

        public static void LogFriendInvite(string sLocation, int nInvited)
        {
            SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().LogEventUP("Social", "Facebook", "Friend", "Invite", new SOList { { "v", nInvited }, { "inv_location", sLocation } });
        }

        public static void CoinTransaction(int nQuantity, string sItem, int nCoins, int nTotalPurchaseCents)
        {
            // Zero coins counts as Acquire, because only negative amounts are labelled Spend.
            SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().LogEventUP("Economy", "Coins", (nCoins >= 0 ? "Acquire" : "Spend"), sItem, new SOList { { "v", nCoins }, { "quantity", nQuantity }, { "purchasecents", nTotalPurchaseCents } });
        }

        public static void PowerupUpdate(string sName, int nDelta, int nCurrent)
        {
            // A zero delta logs no Acquire or Spend entry, but the current amount below is logged
            // on every call.
            if (nDelta != 0)
            {
                SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().LogEventUP("Economy", "Powerup", (nDelta >= 0 ? "Acquire" : "Spend"), sName, new SOList { { "Delta", nDelta }, { "Current", nCurrent } });
            }

            SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().LogEventUP("Economy", "Powerup", "Current", sName, new SOList { { "Current", nCurrent } });
        }

        public static void Offer(string sOffer, AMOfferAction eOfferAction)
        {
            SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().LogEventUP("Engagement", "Offer", sOffer, eOfferAction.ToString(), null);
        }

        public static void SysOps(string s2, string s3, string n, SOList soList = null)
        {
            SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().LogEventUP("SysOps", s2, s3, n, soList);
        }

        public static void IAP(InAppPurchaseProduct oProduct, PurchaseStatus eStatus, string sOrderID, string sError, string sInfo)
        {
            // Both synchronous and asynchronous completion count as success; every other status is
            // logged with success set to false.
            bool bSuccess = (eStatus == PurchaseStatus.Completed) || (eStatus == PurchaseStatus.CompletedAsync);
            SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().LogEventUP("IAP", "Coins", oProduct.FriendlyNameAN, eStatus.ToString(),
                    new SOList
                    {
                        { "v", oProduct.PriceInCents },
                        { "product_id", oProduct.Identifier },
                        { "usd", oProduct.Dollars },
                        { "native_price", oProduct.Price },
                        { "currency", oProduct.CurrencyCode },
                        { "status", eStatus.ToString() },
                        { "order_id", sOrderID },
                        { "error", sError },
                        { "info", sInfo },
                        { "success", bSuccess }
                    });
        }
        #endregion
    }
}
