using System;
using System.Collections;
using System.Collections.Generic;

using leash.core.logging;

namespace leash.core.user
{
	/// <summary>
	/// Gives a set of reward items once per player: the user key it is built with records that they
	/// were given (for the Facebook sign-in reward: coins, lives and a powerup).
	/// </summary>
	public class OneTimeRewardController
	{
		private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "OneTimeRewardController");

		private readonly string m_CollectedKey;
		private readonly List<string> m_RewardItemIds;
		private bool m_InProgress;

		public OneTimeRewardController(string collectedKey, params string[] rewardItemIds)
		{
			m_CollectedKey = collectedKey;
			m_RewardItemIds = (rewardItemIds != null && rewardItemIds.Length > 0)
				? new List<string>(rewardItemIds)
				: new List<string> { zCurrentUser.kSignInCoinRewardName, zCurrentUser.kSignInLivesRewardName, zCurrentUser.kSignInPowerUpRewardName };
		}

		public bool HasCollected
		{
			get { return zCurrentUser.instance.getBool(m_CollectedKey, false, UserDataStore.LocalAndServer); }
		}

		// Gives the rewards unless they were given before; the callback hears whether they were given now.
		public IEnumerator TryGiveReward(Action<zFriendFlixUser.CAsyncOperationResult> onDone)
		{
			zFriendFlixUser.CAsyncOperationResult result = new zFriendFlixUser.CAsyncOperationResult();
			if (HasCollected || m_InProgress)
			{
				s_Log.Info("TryGiveReward", "{0} was given already.", m_CollectedKey);
				result.Success = false;
				if (onDone != null)
				{
					onDone(result);
				}
				yield break;
			}

			m_InProgress = true;
			bool success = true;
			foreach (string itemId in m_RewardItemIds)
			{
				RewardItem item = new RewardItem(itemId);
				if (string.IsNullOrEmpty(item.m_ItemId))
				{
					success = false;
					continue;
				}

				if (item.m_GiftType == zFriendFlixUser.GiftTypes.Coins)
				{
					zFriendFlixUser.CAsyncOperationResult coins = new zFriendFlixUser.CAsyncOperationResult();
					yield return zFriendFlixUser.AcceptGiftCoinsAsync(coins, item.m_ItemId, true, m_CollectedKey);
					success &= coins.Success;
				}
				else
				{
					zFriendFlixUser.acceptGift(item.m_GiftType, item.m_Quantity, true, m_CollectedKey, false);
				}
			}

			if (success)
			{
				zCurrentUser.instance.setBool(m_CollectedKey, true, UserDataStore.LocalAndServer);
				zCurrentUser.instance.save(UserDataStore.LocalAndServer, "One-time reward " + m_CollectedKey);
			}

			m_InProgress = false;
			result.Success = success;
			if (onDone != null)
			{
				onDone(result);
			}
		}
	}
}
