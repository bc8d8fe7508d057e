/*
 * Shows pending credits as confirmation popups whenever an EnterMapEvent arrives. Initialize only
 * adds that listener to m_Events, and Shutdown removes everything registered there. Surface walks
 * zCrazyKitchenCredits from the last credit to the first. It skips credits that cannot be shown
 * yet, collects those that can no longer be awarded, and queues a popup for the rest. Collected
 * credits are removed after the walk. Surfaced credits are flagged IsBeingClaimed so later scans
 * skip them.
 */
using System;
using System.Collections.Generic;
using leash.core.localization;
using leash.core.logging;
using leash.core.powerups;
using leash.core.runtimedata;
using leash.core.service;
using leash.core.subsystems;
using leash.core.wallet.common;
using leash.game.achievements;
using leash.game.progress;
using leash.game.resourcemanager;
using UnityEngine;

using leash.game.analytics;
using leash.game.puzzleflow;
using leash.game.facebook;
using leash.game.ui;
using Assets.Pets.Scripts;



namespace leash.game.ui
{
    internal class CreditUIManager : ISubsystem, ICreditUIManager
    {
        /// <summary>
        /// Keeps the listener registrations so Shutdown can remove them together.
        /// </summary>
        private readonly ZEventBank m_Events = new ZEventBank();
        /// <summary>
        /// Scratch list reused by every Surface call; it is filled and emptied inside the lock, so
        /// it is empty between calls.
        /// </summary>
        private readonly List<zCrazyKitchenCredits.Credit> m_RemovableCredits = new List<zCrazyKitchenCredits.Credit>();

		#region ISubsystem Interface

        private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "CreditUIManager");

        private LogEmitter Log
        {
            get { return s_Log; }
        }


        /// <summary>
        /// The empty array declares no dependencies on other subsystems.
        /// </summary>
        public Type[] GetDependencies()
        {
            return new Type[]
                {
                };
        }


        /// <summary>
        /// The yield break ends the coroutine at its first step; the only work is registering the
        /// map-entry listener.
        /// </summary>
        public System.Collections.IEnumerator Initialize(SubsystemContainer container)
        {
            m_Events.Add(ZEventBank.Listener<EnterMapEvent>(OnEnterMap));

            yield break;
        }

        public void Shutdown()
        {
            m_Events.RemoveAll();
        }

		#endregion

        public void Surface()
        {
            // The lock guards the shared scratch list and keeps two Surface calls on this instance
            // from interleaving.
            lock (m_RemovableCredits)
            {
                List<zCrazyKitchenCredits.Credit> credits = zCrazyKitchenCredits.instance.credits;
                for (int i = (credits.Count-1); i >= 0; i--)
                {
                    zCrazyKitchenCredits.Credit credit = credits[i];
                    if (!IsSurfaceable(credit))
                        continue;

                    if (!IsCreditValid(credit))
                        m_RemovableCredits.Add(credit);
                    else
                        SurfaceCredit(credit);
                }

                // Removal waits until the scan is done, so the credits list is not changed while
                // the loop is still indexing it.
                for (int i = 0, count = m_RemovableCredits.Count; i < count; ++i)
                    zCrazyKitchenCredits.RemoveCredit(m_RemovableCredits[i]);

                m_RemovableCredits.Clear();
            }
        }

        /// <summary>
        /// Null credits and credits already being claimed are never shown. Coin gifts also need
        /// network reachability, no currency award transaction in progress and a non-null session;
        /// other gift types pass. A skipped credit stays in the list and is tried again on the next
        /// map entry.
        /// </summary>
        private bool IsSurfaceable(zCrazyKitchenCredits.Credit credit)
        {
            if (credit == null || credit.IsBeingClaimed)
                return false;

            zFriendFlixUser.GiftTypes giftType = zFriendFlixUser.instance.getGiftType(credit.item);
            if (giftType == zFriendFlixUser.GiftTypes.Coins)
            {
                if (Application.internetReachability == NetworkReachability.NotReachable ||
                    CurrencyAwardService.TxStatus == CurrencyAwardService.TransactionStatus.InProgress ||
                    Authentication.Session== null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only random pre-game and random in-game powerup gifts can be invalid; every other gift
        /// type returns true. The threshold is the furthest unlocked OverallLevelIndex + 1. For
        /// example, with index 9 the threshold is 10, so a pre-game powerup with unlock level 10
        /// qualifies and one at 11 does not. If no inventory item of the right kind qualifies, the
        /// credit is removed.
        /// </summary>
        private bool IsCreditValid(zCrazyKitchenCredits.Credit credit)
        {
            zFriendFlixUser.GiftTypes giftType = zFriendFlixUser.instance.getGiftType(credit.item);
            IGameManager gm = GameSystems.Get<IGameManager>();
            LevelRuntime progressLevel = GameSystems.Get<IPlayerProgress>().GetFurthestUnlockedLevel();
            switch (giftType)
            {
                case zFriendFlixUser.GiftTypes.RandomPreGamePowerup:

                    int nProgressLevelWillBeAtIndex = progressLevel.OverallLevelIndex + 1; // Progress add +1 to the overall level index, before it executes the code that unlocks new powerups (when the powerup requirements are the level completed, that's why I added the +1 here)
                    // we bail if no pregame powerups are available to award
                    PowerupInventoryItem randomPreground = gm.powerupInventory.invList.Find(pInventory => pInventory.getPowerup.m_PreGame && pInventory.getPowerup.findUnlockLevel <= (nProgressLevelWillBeAtIndex));
                    if (randomPreground == null)
                        return false;

                    break;
                case zFriendFlixUser.GiftTypes.RandomInGamePowerup:

                    int nProgLevelWillBeAtIndex = progressLevel.OverallLevelIndex + 1; // Progress add +1 to the overall level index, before it executes the code that unlocks new powerups (when the powerup requirements are the level completed, that's why I added the +1 here)

                    // we bail if no in game powerups are available to award
                    PowerupInventoryItem randomInGame = gm.powerupInventory.invList.Find(pInventory => !pInventory.getPowerup.m_PreGame && pInventory.getPowerup.findUnlockLevel <= nProgLevelWillBeAtIndex);
                    if (randomInGame == null)
                        return false;

                    break;

            }
            return true;
        }

        /// <summary>
        /// IsBeingClaimed is set before the popup is created. Credits without a promoName queue
        /// through the UIPopupManager singleton, and promo credits through IUIGlobal's
        /// VisiblePopupManager. setup runs only when both the popup and its UICreditConfirmation
        /// component exist.
        /// </summary>
        private void SurfaceCredit(zCrazyKitchenCredits.Credit credit)
        {
            credit.IsBeingClaimed = true;
            GameObject gameObject = null;
            if (string.IsNullOrEmpty(credit.promoName))
                gameObject = Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.CreditConfirm);
            else
                gameObject = GameSystems.Get<IUIGlobal>().VisiblePopupManager.CreateAndQueuePopup(UIDialogType.CreditConfirm);

            if (gameObject != null)
            {
                UICreditConfirmation screen = gameObject.GetComponent<UICreditConfirmation>();
                if (screen != null)
                    screen.setup(credit);
            }
        }


        /// <summary>
        /// Every map entry triggers a full scan of pending credits.
        /// </summary>
        private void OnEnterMap(EnterMapEvent e)
        {
            Surface();
        }
    }
}
