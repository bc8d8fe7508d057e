/*
 * Declares the chase event subsystem: active and new-event state, reward availability, and object
 * info by index or level. Prize collection by level returns a RewardSet plus the object index.
 * OnRoundOver takes the round result, and GetNextLevelAndTimer gives its answer through out
 * parameters behind a bool.
 */
using System;
using leash.core.subsystems;
using leash.game.progress;

namespace leash.game.chase
{
	public interface IChaseManager : ISubsystem
	{
		bool NeedMaxPointOut { get; set; }

		bool NewEventStarted { get; }

		bool HasAvailableReward { get; }

		bool IsChaseActive { get; }

		bool HasCheckedForChaseOnLoad { get; set; }

		void Process ();

		void OnRoundOver(ProgressRoundOverCalculated e);

		void CheckForChaseStart();

		void ShowCollectRewardPopup();

		bool GetNextLevelAndTimer(out int levelIndex, out TimeSpan timeLeft);

		ChaseObjectInfo GetChaseInfo(int which);

		ChaseObjectInfo GetChaseInfoAtLevel(int levelIndex);

		RewardSet TryToCollectPrizeAtLevel(int levelIndex, out int objectIndex);

		void DetermineIfMaxShouldPointOutObject(int currentZoneIndex);
	}
}
