/*
 * Declares the Orange Throne event subsystem: the event's id, UTC start and end times and levels,
 * and the player's progress as levels completed, accumulated moves and carrots, reward tiers
 * collected and whether Snowball was defeated. Callers report play through the On methods for map
 * entry and exit, level start, completion, failure and reward collection. Reward tiers are queried
 * by index against carrot counts. Separate ids hold the current, saved, most recent and previously
 * completed events.
 */
using System;
using System.Collections.Generic;
using leash.core.subsystems;

namespace leash.game.progress
{
	public interface IOrangeThroneSystem : ISubsystem
	{
		bool HasPlayerLoadedIntoCurrentEvent { get; }

		int LevelsCompleted { get; }

		int AccumulatedMoves { get; }

		int AccumulatedCarrots { get; }

		int RewardTiersCollected { get; }

		bool HasDefeatedSnowball { get; }

		bool HasCollectedAllTierRewards { get; }

		bool HasCollectedSnowballDefeatedRewards { get; }

		bool HasCollectedAllRewardsFromCurrentEvent { get; }

		/// <summary>
		/// This is only accurate while playing the event itself. Use with caution.
		/// </summary>
		bool IsAtFinalLevel { get; }

		long CurrentEventID { get; }

		long SavedEventID { get; }

		long MostRecentEventID { get; }

		long PreviouslyCompletedEventID { get; }

		/// <summary>
		/// DateTimeKind should be DateTimeKind.Utc. This is deserialized from server, which is always in UTC.
		/// </summary>
		DateTime EventStartTime { get; }

		/// <summary>
		/// DateTimeKind should be DateTimeKind.Utc. This is deserialized from server, which is always in UTC.
		/// </summary>
		DateTime EventEndTime { get; }

		List<LevelRuntime> EventLevels { get; }

		int CarrotsEarnedLastLevel { get; }

		int MovesEarnedLastLevel { get; }

		int LastPlayedLevelIndex { get; }

		string[] SnowballDefeatedRewards { get; }

		bool LostOnFinalLevel { get; }

		int RequiredLevel { get; }

		MapEntryType CurrentMapEntryType { get; }

		bool RequirementsMet();

		bool IsActive();

		bool IsExpired();

		bool IsDLCAvailable();

		void OnEventMapRequested();

		void OnEventMapExit();

		void OnEventLevelStarted();

		void OnEventLevelComplete(int remainingMoves, bool isFinalLevel, int carrotsAccumulated = 0);

		void OnEventLevelFailed(int carrotsAccumulated = 0);

		void OnRewardTierCollected();

		void OnSnowballDefeatedRewardsCollected();

		void ClearEventProgress(bool setCurrentEventID = true);

		void ResetToBeginning();

		LevelRuntime GetEventLevel(int levelIndex);

		TimeSpan GetTimeLeft();

		/// <summary>
		/// Maps a carrot count to a reward tier index, and GetCarrotsNeededForRewardTierIndex gives
		/// the carrots each index needs, for comparison.
		/// </summary>
		int GetIndexOfHighestCompletedRewardTier(int carrots);

		int GetRewardTierCount();

		int GetCarrotsNeededForRewardTierIndex(int index);

		int GetTotalCarrotsNeededToCompleteEvent();

		int GetRemainingCarrotsNeededToCompleteEvent();

		string[] GetTierRewardsFromTierIndex(int index);

		bool HasUncollectedRewards();

		bool IsPreviousEventInTuning();

		bool HasCompletedEntirePreviousEvent();

		/// <summary>
		/// Paired with HasUnhandledEndedEvent, which tells whether an ended event still waits for
		/// this call.
		/// </summary>
		void HandleEndedEvent();

		bool HasUnhandledEndedEvent();

		bool IsServerAvailable();

		bool RebuildAllMetadata();

		void BuildOrangeThroneLevels();
	}
}
