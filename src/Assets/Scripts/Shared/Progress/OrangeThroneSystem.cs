using com.ea.pets.model.proto;
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using leash.core.assetbundles;
using leash.core.config;
using leash.core.config.model;
using leash.core.logging;
using leash.core.subsystems;
using leash.core.network;
using leash.core.time;

using leash.game.assetbundlesystem;
using leash.game.puzzle;
using leash.game.resourcemanager;

namespace leash.game.progress
{
	/// <summary>
	/// Maintains all the runtime data about Orange Throne
	/// and the current limited time event.
	/// </summary>
	public class OrangeThroneSystem : ISubsystem, IOrangeThroneSystem
	{
        /// <summary>
        /// Default level required for Orange Throne
        /// if server tuning is not usable.
        /// </summary>
        private const int kDefaultRequiredLevelForOrangeThrone = 20;
        
		/// <summary>
		/// Test event ID.  Used when the test event is created.
		/// </summary>
		private const long kDebugTestEventID = -1;
		
		/// <summary>
		/// The tuning reward tiers reference this ALSO.
		/// </summary>
		private static readonly string[] kDebugTestEventSnowballDefeatedRewards =
		{
			"MapRewardCoin100",
			"MapRewardPregameColorbomb"
		};

		/// <summary>
		/// The tuning reward tiers reference this ALSO.
		/// </summary>
		private static readonly string[] kDebugTestEventRewardTier1 =
		{
			"MapRewardCoin10"
		};

		/// <summary>
		/// The tuning reward tiers reference this ALSO.
		/// </summary>
		private static readonly string[] kDebugTestEventRewardTier2 =
		{
			"MapRewardPregameLineclear",
			"MapRewardPregameColorbomb"
		};

		/// <summary>
		/// The tuning reward tiers reference this ALSO.
		/// </summary>
		private static readonly string[] kDebugTestEventRewardTier3 =
		{
			"MapRewardCoin50"
		};

		/// <summary>
		/// The tuning reward tiers reference this ALSO.
		/// </summary>
		private static readonly string[] kDebugTestEventRewardTier4 =
		{
			"MapRewardPowerupTileclear",
			"MapRewardPowerupRowColumn"
		};

		/// <summary>
		/// The tuning reward tiers reference this ALSO.
		/// </summary>
		private static readonly string[] kDebugTestEventRewardTier5 =
		{
			"MapRewardCoin100"
		};

		/// <summary>
		/// Debugging menu's title for the current level that 
		/// would be loaded, given the current value from the
		/// server and when we're trying to override that value.
		/// </summary>
		private const string kDebugMenuLevelTitle = "Orange Throne/Level {0}";
		
		/// <summary>
		/// How often the default test event should get a
		/// new reward tier added.
		/// </summary>
		private const int kDebugTestEventRewardTeirIntervals = 20;
		
		/// <summary>
		/// Log emitter.
		/// </summary>
		private readonly static LogEmitter s_LogEmitter = new LogEmitter( LogGroups.Game, "OrangeThroneSystem" );
		
		/// <summary>
		/// Used to regsiter and unregister event listeners.
		/// </summary>
		private readonly ZEventBank m_EventBank = new ZEventBank();
		
		/// <summary>
		/// Disk persisted data. 
		/// </summary>
		private OrangeThroneSaveData m_PersistentData;

		/// <summary>
		/// Reference to the live levels of the current event.
		/// </summary>
		private List<LevelRuntime> m_EventLevels = new List<LevelRuntime>();

		/// <summary>
		/// List of reward tier data.
		/// These are constructed from the configured data
		/// in PuzzleLevelConfig and being used directly
		/// for simple lookup and comparison.
		/// </summary>
		private List<RewardTier> m_RewardTiers = new List<RewardTier>();
		
		/// <summary>
		/// The ordered level IDs of the levels we should load.
		/// </summary>
		private List<int> m_LevelIds;
		
		/// <summary>
		/// Whether the debug test event is active.
		/// </summary>
		private bool m_DebugTestEventActive;
		
		/// <summary>
		/// When this is true, the player level requirement and
		/// the server availability checks are skipped.
		/// </summary>
		private bool m_DebugIgnoreRestrictions;
		
		/// <summary>
		/// Used by the debug test event.  Ends
		/// the debug event at the exact time this
		/// is set to on the device.
		/// </summary>
		private DateTime m_DebugTestEventEndTime = DateTime.MinValue;

		/// <summary>
		/// Defines types of orange throne rewards tiers.
		/// </summary>
		public struct RewardTier
		{
			/// <summary>
			/// A cumulative threshold counted from zero carrots, not the amount added by this tier
			/// alone.
			/// </summary>
			public int RequiredCarrots;
			public string[] Rewards;
			
			public RewardTier( int requiredCarrots, string[] rewards )
			{
				this.RequiredCarrots = requiredCarrots;
				this.Rewards = rewards;
			}
		}

        public bool HasPlayerLoadedIntoCurrentEvent
        {
            get
            {
                // When there is no event and nothing saved, both sides are 0, so this is true.
                return ((CurrentEventID == m_PersistentData.EventID) ||
                    (CurrentEventID == m_PersistentData.PreviouslyCompletedEventID));
            }
        }

		/// <summary>
		/// Number of levels the user has completed in the current event.
		/// </summary>
		public int LevelsCompleted
		{
			get { return m_PersistentData.LevelsCompleted; }
			private set { m_PersistentData.LevelsCompleted = value; }
		}
		
		/// <summary>
		/// Number of extra moves the player has accumulated so far for the current run.
		/// </summary>
		public int AccumulatedMoves
		{
			get { return m_PersistentData.AccumulatedMoves; }
			private set { m_PersistentData.AccumulatedMoves = value; }
		}
		
		/// <summary>
		/// Number of carrots a player has accumulated so far for the current run.
		/// </summary>
		public int AccumulatedCarrots
		{
			get { return m_PersistentData.AccumulatedCarrots; }
			private set { m_PersistentData.AccumulatedCarrots = value; }
		}
		
		/// <summary>
		/// How many reward tier rewards have been collected.
		/// </summary>
		public int RewardTiersCollected
		{
			get { return m_PersistentData.TierRewardsCollected; }
			private set { m_PersistentData.TierRewardsCollected = value; }
		}
		
		/// <summary>
		/// If the last snowball has been defeated this event.
		/// </summary>
		public bool HasDefeatedSnowball
		{
			get { return m_PersistentData.HasDefeatedSnowball; }
			private set { m_PersistentData.HasDefeatedSnowball = value; }
		}
		
		/// <summary>
		/// The player has collected all of the reward tiers.
		/// </summary>
		public bool HasCollectedAllTierRewards
		{
			// With no reward tiers this is always true.
			get { return RewardTiersCollected >= m_RewardTiers.Count; }
		}
		
		/// <summary>
		/// The snowball defeated rewards have been collected.
		/// </summary>
		public bool HasCollectedSnowballDefeatedRewards
		{
			get { return m_PersistentData.HasCollectedSnowballDefeatedRewards; }
			private set { m_PersistentData.HasCollectedSnowballDefeatedRewards = value; }
		}
		
		/// <summary>
		/// All available rewards have been collected for the current event.
		/// </summary>
		public bool HasCollectedAllRewardsFromCurrentEvent
		{
			get
			{
				return (HasPlayerLoadedIntoCurrentEvent &&
				        HasCollectedAllTierRewards
				        && HasCollectedSnowballDefeatedRewards);
			}
		}
		
		/// <summary>
		/// Is the player at the final level of Orange Throne.
		/// </summary>
		public bool IsAtFinalLevel
		{
			// With 5 levels this becomes true once 4 are completed; with no levels loaded Count-1
			// is -1, so it is always true.
			get { return LevelsCompleted >= EventLevels.Count-1; }
		}
		
		/// <summary>
		/// Current event ID.  0 means there is no event currently available.
		/// </summary>
		public long CurrentEventID { get; private set; }
		
		/// <summary>
		/// The last playing event's ID.
		/// </summary>
		public long SavedEventID
		{
			get { return m_PersistentData.EventID; }
			private set { m_PersistentData.EventID = value; }
		}
		
		/// <summary>
		/// The most recent event ID, current or not.
		/// </summary>
		public long MostRecentEventID { get; private set; }

        public long PreviouslyCompletedEventID
        {
            get { return m_PersistentData.PreviouslyCompletedEventID; }
            private set { m_PersistentData.PreviouslyCompletedEventID = value; }
        }
		
		/// <summary>
		/// The type of map entry settings to use when visiting the map.
		/// </summary>
		public MapEntryType CurrentMapEntryType { get; private set; }
		
		/// <summary>
		/// Get the start time of the current event.
		/// If there is no current event, this returns DateTime.MinValue.
		/// </summary>
		public DateTime EventStartTime { get; private set; }
		
		/// <summary>
		/// Get the time when the current event ends.
		/// If there is no current event, this returns DateTime.MinValue.
		/// </summary>
		public DateTime EventEndTime { get; private set; }
		
		/// <summary>
		/// Reference to the puzzle levels that the user will need to play.
		/// This changes with each new event, and each day.
		/// Length of this array will be 0 if no tuning for the event is found on the device.
		/// </summary>
		public List<LevelRuntime> EventLevels
		{ get { return m_EventLevels; } }
		
		/// <summary>
		/// How many carrots did the user earn last level? (for UI purposes)
		/// </summary>
		public int CarrotsEarnedLastLevel { get; private set; }
		
		/// <summary>
		/// How many moves did the user get last level? (for UI purposes)
		/// </summary>
		public int MovesEarnedLastLevel { get; private set; }
		
		/// <summary>
		/// Tracks the last level played before win/loss. Set upon winning.
		/// </summary>
		public int LastPlayedLevelIndex { get; private set; }
		
		/// <summary>
		/// The snowball defeated rewards for the current event.
		/// </summary>
		public string[] SnowballDefeatedRewards { get; private set; }
		
		/// <summary>
		/// The user lost the most recent level.
		/// </summary>
		public bool LostOnFinalLevel { get; private set; }

        /// <summary>
        /// Required level to play Orange Throne.
        /// </summary>
        public int RequiredLevel
        {
            get
            {
                // Use either the hardcoded default, or the configured value if available.
                return Config.getValue<int>("OrangeThroneRequiredLevel", kDefaultRequiredLevelForOrangeThrone);
            }
        }

        /// <summary>
        /// Is there a round in progress. Tracked to see if the player got
        /// war or if they left before winning/losing. If the player left
        /// mid-level, none of the level results are applied.
        /// </summary>
        private bool IsRoundInProgress
        {
            get { return m_PersistentData.IsRoundInProgress; }
            set { m_PersistentData.IsRoundInProgress = value; }
        }

		/// <summary>
		/// Backing property for Log that grabs
		/// the log emitter defined above.
		/// </summary>
		private static LogEmitter Log
		{
			get { return s_LogEmitter; }
		}

		#region ISubsystem
		/// <summary>
		/// Initialize this subsystem instance.
		/// </summary>
		/// <param name="container">The subsystem container.</param>
		public IEnumerator Initialize( SubsystemContainer container )
		{
			CurrentMapEntryType = MapEntryType.Default;
			
			RegisterEventListeners();
			
			// On failure the failure result is yielded before the debug menu is set up.
			if ( !this.Reinitialize() )
			{
				yield return InitializeResult.Failure;
			}

			PopulateDebugMenu();
			
			yield return InitializeResult.Success;
		}
		
		/// <summary>
		/// The order subsystems should be shut down.
		/// </summary>
		public Type[] GetDependencies()
		{
			// Returns the subsystems this one depends on, which the container uses for ordering.
			return new Type[]
			{
				typeof( leash.game.usermanager.IUserManager ),
				typeof( leash.core.config.IGameConfigManager ),
                typeof( IPlayerProgress ),
			};
		}
		
		/// <summary>
		/// Shut this subsystem down.
		/// </summary>
		public void Shutdown()
		{
			m_EventBank.RemoveAll();
		}

		/// <summary>
		/// Retrieves a flattened list of all possible OT max levels.
		/// </summary>
		/// <returns>Levels</returns>
		public static IEnumerable<PuzzleLevelConfig.LevelData> GetAllOrangeThroneLevels()
		{
			// Levels are returned group by group, in the config order.
			PuzzleLevelConfig.OrangeThroneLevelData levelData = ConfigAsset<PuzzleLevelConfig>.Instance.OrangeThroneLevels;
			foreach(PuzzleLevelConfig.OrangeThroneLevelGroup levelGroup in levelData.LevelGroups)
			{
				foreach(PuzzleLevelConfig.LevelData level in levelGroup.Levels)
				{
					yield return level;
				}
			}
		}
		#endregion
		
		#region IOrangeThroneSystem
		/// <summary>
		/// The player's requirements are met.
		/// Reasons unmet:
		/// Not high enough level.
		/// All rewards are collected for the current event.
		/// The event hasn't started yet or has expired.
		/// </summary>
		public bool RequirementsMet()
		{
			// Check player requirements.
			// First level is for loaded, so progress level + 1 is the first level where the player is.
			if ( !m_DebugIgnoreRestrictions )
			{
				IPlayerProgress player = GameSystems.Get<IPlayerProgress>();
				// The furthest unlocked index is zero-based, so 1 is added to compare as a level
				// number: index 19 is level 20 and meets the default requirement of 20.
				int playerLevel = player.GetFurthestUnlockedLevel().OverallLevelIndex + 1;
				
				if ( playerLevel < RequiredLevel )
				{
					return false;
				}
			}
			
			// A player loaded into an event, and completed all rewards.
			// HasCollectedSnowballDefeatedRewards is part of this,
			// because if the user hasn't collected the reward tier rewards
			// they have to collect and play one more level to collect the rest.
			if ( HasPlayerLoadedIntoCurrentEvent && HasCollectedAllRewardsFromCurrentEvent )
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// The event is able to be played, as long as requirements are met.
		/// Reasons not able:
		/// Event hasn't started yet, or has expired.
		/// </summary>
		public bool IsActive()
		{
			// Checked in this order: no event, no server time or server config, then expiry.
			if ( CurrentEventID == 0)
			{
				return false;
			}
			
			if ( !IsServerAvailable() )
			{
				return false;
			}
			
			if ( IsExpired() )
			{
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Checks if Orange Throne DLC needed for Orange Throne has all it's dependencies (bundle already used but must not be expecting a movie for Orange Throne)
		/// </summary>
		public bool IsDLCAvailable()
		{
			// The base event priority is always required; each level adds the priorities its
			// scene's movie needs, without duplicates.
			List<ManifestEntry.DownloadPriority> dlc = new List<ManifestEntry.DownloadPriority>();
			dlc.Add( ManifestEntry.DownloadPriority.Event_OrangeThrone );
			
			foreach (LevelRuntime levelRuntime in EventLevels)
			{
				ManifestEntry.DownloadPriority[] priorities = MovieRequirementManifest.Instance.GetMovieRequirementPriority( levelRuntime.Tuning.SceneObjectAssetName );
				for ( int i = 0; i < priorities.Length; i++ )
				{
					if ( !dlc.Contains( priorities[ i ] ) )
					{
						dlc.Add( priorities[ i ] );
					}
				}
			}
			
			IAssetBundleSystem assetBundleSystem = leash.core.subsystems.SubsystemContainerSingleton<GameSystems>.Get<IAssetBundleSystem>();
			for ( int i = 0; i < dlc.Count; i++ )
			{
				if ( !assetBundleSystem.IsPriorityAvailable( (int)dlc[ i ], false ) )
				{
					return false;
				}
			}
			
			return true;
		}

		/// <summary>
		/// The event map is loaded and a new event hasn't been played before this call.
		/// This is used to check for valid entries into Orange Throne;
		/// if the user went directly to a level, this won't be called.
		/// </summary>
		public void OnEventMapRequested()
		{
			if ( CurrentEventID == 0 )
			{
				Log.Warning( "OnFirstDisplayOfEvent", "Orange Throne accessed when event shouldn't be accessible." );
				return;
			}
			
			// A different saved ID means this is the player's first visit to the current event, so
			// all progress is cleared and the saved ID is set to the current event.
			if ( m_PersistentData.EventID != CurrentEventID )
			{
				ClearEventProgress(true);
				ZEventSystem.Raise( new OrangeThroneNewEventEnteredEvent() );
			}
            else if ( IsRoundInProgress )
            {
                ResetToBeginning();
            }
		}
		
		/// <summary>
		/// The player has exited the Orange Throne event map.
		/// This is used to reset on-map entry settings.
		/// </summary>
		public void OnEventMapExit()
		{
			CurrentMapEntryType = MapEntryType.Default;
			
			// When simply pressing back, don't show any results on return.
			CarrotsEarnedLastLevel = 0;
			MovesEarnedLastLevel = 0;
		}
		
		/// <summary>
		/// The player has started an event level.
		/// </summary>
		public void OnEventLevelStarted()
		{
			IsRoundInProgress = true;
		}

		/// <summary>
		/// The player has won an event level.
		/// </summary>
		/// <param name="remainingMoves">The player's current remaining moves.</param>
		/// <param name="isFinalLevel">Was this the last level played?</param>
		/// <param name="carrotsAccumulated">The carrots accumulated this level.</param>
		public void OnEventLevelComplete( int remainingMoves,
		                                  bool isFinalLevel,
		                                  int carrotsAccumulated = 0 )
		{
			if ( !isFinalLevel )
			{
				// Add moves to accumulated.
				AccumulatedMoves += remainingMoves;
			}
			else
			{
				// Final level won.  Bonus moves are not given regardless of whether they had any left over.
				AccumulatedCarrots += carrotsAccumulated;
				// On the final level the moves left replace the accumulated total instead of
				// adding to it, and carrots are only added here, not on earlier wins.
				AccumulatedMoves = remainingMoves;
				HasDefeatedSnowball = true;

				if ( carrotsAccumulated > 0 )
				{
					AnalyticsService.LogCustomEvent_OrangeThroneCarrotsCollected( carrotsAccumulated, AccumulatedCarrots );
				}

				AchievementTracker.Instance.SetAchievementProgress( AchievementInfo.AchievementType.DefeatSnowball, 1 );
			}
			
			SetLastPlayedLevelIndex();
			// Clamped so repeated wins cannot push the count past the number of event levels.
			LevelsCompleted = Mathf.Min( LevelsCompleted+1, m_EventLevels.Count );
			
			CurrentMapEntryType = MapEntryType.OnWin;
			LostOnFinalLevel = false;
			
			MovesEarnedLastLevel = remainingMoves;
			CarrotsEarnedLastLevel = carrotsAccumulated;

			// Cleared before the save so the stored state shows the round as finished; otherwise
			// the next map visit would treat it as abandoned and reset the run.
			IsRoundInProgress = false;
			
			// Save immediately.
			zCurrentUser.instance.save( UserDataStore.LocalAndServer, "Orange Throne Level Complete" );
		}
		
		/// <summary>
		/// The player lost an event level.
		/// </summary>
		/// <param name="carrotsAccumulated">
		/// The carrots accumulated this level.
		/// </param>
		public void OnEventLevelFailed( int carrotsAccumulated = 0 )
		{
			// Carrot loss is still accumulated if a level is lost.
			AccumulatedCarrots += carrotsAccumulated;
			CarrotsEarnedLastLevel = carrotsAccumulated;
			
			if ( carrotsAccumulated > 0 )
			{
				AnalyticsService.LogCustomEvent_OrangeThroneCarrotsCollected( carrotsAccumulated, AccumulatedCarrots );
			}

			SetLastPlayedLevelIndex();

			// Lose!
			// No last level reticules or moves earned to show.
			CurrentMapEntryType = MapEntryType.OnLose;
			// Must be read before ResetToBeginning below, which zeroes LevelsCompleted; afterwards
			// IsAtFinalLevel would only reflect an empty run.
			LostOnFinalLevel = IsAtFinalLevel;
			
			ResetToBeginning();
			
			// Save immediately.
			zCurrentUser.instance.save( UserDataStore.LocalAndServer, "Orange Throne Level Failed" );
		}
		
		/// <summary>
		/// Collect a newly completed reward tier.
		/// </summary>
		public void OnRewardTierCollected()
		{
			// The achievement is set once the count reaches the number of tiers; later calls set
			// it again.
			RewardTiersCollected++;
			
			// Achievement check.
			if ( RewardTiersCollected >= m_RewardTiers.Count )
			{
				AchievementTracker.Instance.SetAchievementProgress( AchievementInfo.AchievementType.CompleteAllRewardTiers, 1 );
			}
		}
		
		/// <summary>
		/// Collect the snowball defeated rewards.
		/// </summary>
		public void OnSnowballDefeatedRewardsCollected()
		{
			HasCollectedSnowballDefeatedRewards = true;
		}
		
		/// <summary>
		/// Clear the current event's progress.
		/// This zeroes everything out.
		/// This function does not call Save.
		/// </summary>
		public void ClearEventProgress( bool setCurrentEventID = true )
		{
			// Clear accumulated event properties.  Not the last event ID.
			m_PersistentData.EventID = setCurrentEventID ? CurrentEventID : 0;
			m_PersistentData.AccumulatedCarrots = 0;
			m_PersistentData.HasDefeatedSnowball = false;
			m_PersistentData.TierRewardsCollected = 0;
			m_PersistentData.HasCollectedSnowballDefeatedRewards = false;
			LastPlayedLevelIndex = 0;
			
			ResetToBeginning();
		}
		
		/// <summary>
		/// Clear event progress and level progress.
		/// Sets progress of the current you can play
		/// to the first level and no moves accumulated.
		/// </summary>
		public void ResetToBeginning()
		{
			m_PersistentData.AccumulatedMoves = 0;
			m_PersistentData.LevelsCompleted = 0;
			IsRoundInProgress = false;
			// Clearing this key lets the new-event popup be shown again after any reset.
			ZUserKeys.SetBool( "HasSeenNewOrangeThroneEventPopup", false );
		}
		
		/// <summary>
		/// Get a reference to an event level runtime.
		/// </summary>
		/// <param name="levelIndex">The level in the event to fetch.</param>
		/// <returns>The event level runtime, or null if the index is out of range.</returns>
		public LevelRuntime GetEventLevel( int levelIndex )
		{
			if ( levelIndex >= 0 && levelIndex < EventLevels.Count )
			{
				return EventLevels[levelIndex];
			}

			Log.Warning( "GetEventLevel", "Index ({0}) out of range for event levels.", levelIndex );
			
			return null;
		}
		
		/// <summary>
		/// Get the amount of time left until the end
		/// of the current event for as long as the event is available.
		/// </summary>
		/// <returns>The remaining time before this event ends. Can be negative.</returns>
		public TimeSpan GetTimeLeft()
		{
			// Negative once the end has passed; with no event EventEndTime is DateTime.MinValue,
			// so the result is a large negative span.
			return EventEndTime - AppTime.ServerNow;
		}
		
		/// <summary>
		/// Test if the orange throne event has expired.
		/// </summary>
		/// <returns>True if the event has expired.</returns>
		public bool IsExpired()
		{
			// With no event EventEndTime is DateTime.MinValue, so this is always true.
			return EventEndTime <= AppTime.ServerNow;
		}

		/// <summary>
		/// Gets the index of the highest completed reward tier based carrot amount.
		/// </summary>
		/// <returns>The index of the highest completed reward tier or -1 if none are completed.</returns>
		public int GetIndexOfHighestCompletedRewardTier( int carrots )
		{
			// Walks the tiers in list order and stops at the first one the carrots cannot reach,
			// so it relies on tiers being sorted by ascending RequiredCarrots. With tiers at 20,
			// 40 and 60, 45 carrots stops at index 2 and returns 1, 10 carrots returns -1, and 60
			// or more returns 2, the last index.
			int result = 0;
			for ( ; result < m_RewardTiers.Count; ++result )
			{
				if ( m_RewardTiers[result].RequiredCarrots > carrots )
				{
					break;
				}
			}
			
			return result - 1;
		}
		
		/// <summary>
		/// Gets the count of reward tiers the player can find.
		/// </summary>
		/// <returns>Count of reward tiers for this event.</returns>
		public int GetRewardTierCount()
		{
			return m_RewardTiers.Count;
		}
		
		/// <summary>
		/// Get the amount of carrots needed to reach a particular reward index.
		/// </summary>
		/// <param name="index">The index of the reward to look up.</param>
		/// <returns>The amount of carrots needed starting from levels completion zero.</returns>
		public int GetCarrotsNeededForRewardTierIndex( int index )
		{
			if ( index >= 0 && index < m_RewardTiers.Count )
			{
				return m_RewardTiers[index].RequiredCarrots;
			}
			
			// Out-of-range indexes return 0 rather than logging, unlike the other tier lookups.
			return 0;
		}
		
		/// <summary>
		/// Get the total number of carrots needed to complete the event.
		/// </summary>
		/// <returns>The total number of carrots needed to collect all reward tiers to complete the event.</returns>
		public int GetTotalCarrotsNeededToCompleteEvent()
		{
			if ( m_RewardTiers.Count == 0 )
			{
				return 0;
			}
			
			return m_RewardTiers[m_RewardTiers.Count - 1].RequiredCarrots;
		}
		
		/// <summary>
		/// Get the total number of carrots still to earn to finish the event.
		/// </summary>
		/// <returns>The number of carrots that the user would need to earn to finish the event.</returns>
		public int GetRemainingCarrotsNeededToCompleteEvent()
		{
			// Becomes negative when the player has more carrots than the last tier needs, and
			// equals minus the accumulated carrots when there are no tiers.
			return GetTotalCarrotsNeededToCompleteEvent() - AccumulatedCarrots;
		}
		
		/// <summary>
		/// Gets rewards by index.
		/// </summary>
		/// <param name="index">The reward tier index.</param>
		/// <returns>An array of reward names.</returns>
		public string[] GetTierRewardsFromTierIndex( int index )
		{
			if ( index >= 0 && index < m_RewardTiers.Count )
			{
				return m_RewardTiers[index].Rewards;
			}
			
			Log.Warning( "GetTierRewardsFromTierIndex", "Index ({0}) out of range for reward tiers.", index );
			
			return null;
		}
		
		/// <summary>
		/// Check if the play has any uncollected rewards.
		/// </summary>
		/// <returns>True if there are uncollected rewards, false otherwise.</returns>
		public bool HasUncollectedRewards()
		{
			// Snowball.
			if ( HasDefeatedSnowball && !HasCollectedSnowballDefeatedRewards )
			{
				return true;
			}
			
			// Rewards.
			int highestCompletedRewardTier = GetIndexOfHighestCompletedRewardTier( AccumulatedCarrots );
			// The tier index is zero-based and RewardTiersCollected is a count, so "index >=
			// count" means at least one reached tier is still unclaimed. With 2 tiers collected
			// and a highest reached index of 2, tier 2 is owed; with no reached tier the index is
			// -1 and this is false.
			if ( highestCompletedRewardTier >= RewardTiersCollected )
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Check whether the previous event is captured within
		/// the tuning file. If this is false, the rewards will
		/// never be handed out.
		/// </summary>
		/// <returns>True if the old event is in tuning, false otherwise.</returns>
		public bool IsPreviousEventInTuning()
		{
			long previousEventID = m_PersistentData.EventID;
			
			// No previous event ID.
			if ( previousEventID == 0 )
			{
				return false;
			}
			
			PuzzleLevelConfig.OrangeThroneEventData eventData =
				PuzzleLevelConfig.Instance.OrangeThroneEvents.Find(
					delegate ( PuzzleLevelConfig.OrangeThroneEventData e ) { return e.EventID == previousEventID; } );

			return ( eventData != null );
		}

		/// <summary>
		/// Has player completed the entirety of the previous event?
		/// </summary>
		/// <returns>If the user has personally complete the previous event.</returns>
		public bool HasCompletedEntirePreviousEvent()
		{
			// If the last snowball wasn't defeated, there's nothing to do.
			if ( !HasDefeatedSnowball )
			{
				return false;
			}

			long previousEventID = m_PersistentData.EventID;
			PuzzleLevelConfig.OrangeThroneEventData eventData =
				PuzzleLevelConfig.Instance.OrangeThroneEvents.Find(
					delegate ( PuzzleLevelConfig.OrangeThroneEventData e ) { return e.EventID == previousEventID; } );

			if ( eventData == null )
			{
				return false;
			}
			OrangeThroneEventOverride eventOverride = GetEventOverrides( previousEventID );

			// Holds the index of the last tier, which selects both the tuning tier and its server
			// override; its required carrots are the amount needed to finish the event.
			int carrotsRequiredForLastReward = eventData.RewardTiers.Count - 1;
			PuzzleLevelConfig.OrangeThroneRewardTierData lastReward = eventData.RewardTiers[carrotsRequiredForLastReward];
			OrangeThroneRewardTierOverride lastRewardOverride = this.GetRewardOverride( eventOverride, carrotsRequiredForLastReward );
			// Same rule as Build: a positive override requirement replaces the tuning value,
			// anything else keeps it.
			int carrotsRequiredInt = lastRewardOverride == null || lastRewardOverride.requiredCarrots <= 0 ? lastReward.RequiredCarrots : lastRewardOverride.requiredCarrots;

			if ( carrotsRequiredInt > m_PersistentData.AccumulatedCarrots )
			{
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Uses the locally saved rewards to determine what the
		/// player is owed after the event ends and how many reward
		/// tiers they got.  This is used to ensure the player receives
		/// some reward even if they didn't check in with the server
		/// after completing the event.
		/// </summary>
		public void HandleEndedEvent()
		{
			if ( !HasUnhandledEndedEvent() )
			{
				return;
			}
			
			long previousEventID = m_PersistentData.EventID;
			
			// Interpret the locally saved data.
			PuzzleLevelConfig.OrangeThroneEventData eventData =
				PuzzleLevelConfig.Instance.OrangeThroneEvents.Find(
					delegate ( PuzzleLevelConfig.OrangeThroneEventData e ) { return e.EventID == previousEventID; } );
			
			if ( eventData == null )
			{
				return;
			}

			List<string> rewards = new List<string>();
			OrangeThroneEventOverride eventOverride = GetEventOverrides( previousEventID );
			
			for ( int i = 0; i < eventData.RewardTiers.Count; ++i )
			{
				// Already claimed.
				if ( m_PersistentData.TierRewardsCollected > i )
				{
					continue;
				}
				
				PuzzleLevelConfig.OrangeThroneRewardTierData reward = eventData.RewardTiers[i];
                OrangeThroneRewardTierOverride rewardOverride = this.GetRewardOverride( eventOverride, i );
                // An override only replaces the carrot requirement when it is above zero; a zero
                // or negative value keeps the tuning amount. Build applies the same rule, so live
                // and ended-event thresholds agree.
                int carrotsRequired = rewardOverride == null || rewardOverride.requiredCarrots <= 0 ? reward.RequiredCarrots : rewardOverride.requiredCarrots;
				
				// Not enough carrots.
				if ( carrotsRequired > m_PersistentData.AccumulatedCarrots )
				{
					// Stops at the first tier the saved carrots cannot reach, so, as with the live
					// tiers, later tiers are assumed to need at least as many carrots.
					break;
				}
				
				// Use the override rewards if present and not empty.
				if(rewardOverride != null && rewardOverride.rewards != null && rewardOverride.rewards.Count > 0)
				{
					rewards.AddRange( rewardOverride.rewards );
				}
				else
				{
					rewards.AddRange( reward.Rewards );
				}
			}

			if ( m_PersistentData.HasCollectedSnowballDefeatedRewards == false
			    && m_PersistentData.HasDefeatedSnowball != false )
			{
                if (eventOverride != null && eventOverride.snowballDefeatedRewards != null && eventOverride.snowballDefeatedRewards.Count > 0)
                {
                    rewards.AddRange(eventOverride.snowballDefeatedRewards);
                }
                else
                {
				    rewards.AddRange( eventData.SnowballDefeatedRewards );
                }
			}

			// The saved ID is moved to PreviouslyCompletedEventID and cleared before rewards are
			// granted and saved. With EventID at 0, IsPreviousEventInTuning and
			// HasUnhandledEndedEvent return false, so the same rewards are not handed out a second
			// time.
			PreviouslyCompletedEventID = m_PersistentData.EventID;
			m_PersistentData.EventID = 0;

			zFriendFlixUser.GiveRewards( rewards, "PreviousOrangeThroneEvent", false );
			
			zCurrentUser.instance.save( UserDataStore.LocalAndServer, "OT Handle Expired Event" );
		}

		/// <summary>
		/// Check whether the event needed to be handled after the end.
		/// This has to check the ID because there may be different 
		/// IDs for different hours and days, so an event "ended"
		/// multiple times (once for each different ID) and handled.
		/// A user may choose to collect the rewards from an earlier
		/// instance of the event that the event map flow would prefer
		/// they hadn't.
		/// </summary>
		/// <returns>True if the event should be handled.</returns>
		public bool HasUnhandledEndedEvent()
		{
			// The tuning check comes first, so a cleared saved ID of 0 ends the check before
			// server state is read.
			if ( !IsPreviousEventInTuning() )
			{
				return false;
			}
			
			if ( !IsServerAvailable() )
			{
				return false;
			}
			
			//If we don't have a starting EventID, we don't have a previous event
			if ( m_PersistentData.EventID != 0 )
			{
				// New event.
				if ( m_PersistentData.EventID != CurrentEventID )
				{
					return true;
				}
				
				// Expired.
				if ( this.IsExpired() )
				{
					return true;
				}

				// Miscount, player loaded and got it all, but closed game before the data saved to server
				if ( HasCollectedAllRewardsFromCurrentEvent )
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Determine whether the server connection is available and true time has been retrieved.
		/// </summary>
		public bool IsServerAvailable()
		{
			// The debug flag skips both checks, which also lets Build pick events without a server
			// connection.
			if ( !m_DebugIgnoreRestrictions )
			{
				if ( !TimeManager.Instance.HasServerTime )
				{
					return false;
				}
				
				// Config that came from anywhere other than the server does not count, even when
				// server time is known.
				if ( Singleton<GAEAppConfigService>.Instance.CurrentSource != GAEHelper.Source.SERVER )
				{
					return false;
				}
			}
			
			return true;
		}
		#endregion
		
		#region Implementation Methods
		/// <summary>
		/// Load all Orange Throne event data from config.
		/// </summary>
		public bool Build()
		{
			m_RewardTiers.Clear();
			
			CurrentEventID = 0;
			MostRecentEventID = 0;
			EventStartTime = DateTime.MinValue;
			EventEndTime = DateTime.MinValue;
			
			PuzzleLevelConfig config = ConfigAsset<PuzzleLevelConfig>.Instance;
			if ( config == null )
			{
				Log.Error( "Build", "Unable to create PuzzleLevelConfig instance.  Does this asset exist in the project?" );
				return false;
			}
			
			// Save us the trouble of working with the config data when there's no server connection.
			if ( !IsServerAvailable() )
			{
				// Without server time and server config, no event is selected: CurrentEventID
				// stays 0, there are no reward tiers and no level IDs are requested.
				return true;
			}
			
			if ( !m_DebugTestEventActive )
			{
				long currentUTCTicks = AppTime.ServerNow.Ticks;
				long mostRecentEventStartTime = 0;
				for ( int eventIndex = 0; eventIndex < config.OrangeThroneEvents.Count; ++eventIndex )
				{
					PuzzleLevelConfig.OrangeThroneEventData data = config.OrangeThroneEvents[eventIndex];
					OrangeThroneEventOverride eventOverride = this.GetEventOverrides( data.EventID );
					
					long startTime = data.StartTime;
					long endTime = data.EndTime;
					
					if ( eventOverride != null )
					{
						// An override time of 0 means "not overridden", so the tuning start or end
						// stays in force.
						if ( eventOverride.startTime != 0 )
						{
							startTime = eventOverride.startTime;
						}
						
						if ( eventOverride.endTime != 0 )
						{
							endTime = eventOverride.endTime;
						}
					}
					
					// Event available?
					if ( startTime <= currentUTCTicks && endTime >= currentUTCTicks )
					{
						CurrentEventID = data.EventID;
						MostRecentEventID = CurrentEventID;
						EventStartTime = new DateTime( startTime );
						EventEndTime = new DateTime( endTime );
						
						// Snowball rewards are globally required.
						if ( eventOverride != null && eventOverride.snowballDefeatedRewards != null && eventOverride.snowballDefeatedRewards.Count > 0 )
						{
							SnowballDefeatedRewards = eventOverride.snowballDefeatedRewards.ToArray();
						}
						else
						{
							SnowballDefeatedRewards = data.SnowballDefeatedRewards.ToArray();
						}
						
						// Reward tiers.
						for ( int rewardIndex = 0; rewardIndex < data.RewardTiers.Count; ++rewardIndex )
						{
							PuzzleLevelConfig.OrangeThroneRewardTierData rewardData = data.RewardTiers[rewardIndex];
							int carrotsRequired = rewardData.RequiredCarrots;
							string[] rewards = rewardData.Rewards.ToArray();
							
							if ( eventOverride != null )
							{
								OrangeThroneRewardTierOverride rewardOverride = this.GetRewardOverride( eventOverride, rewardIndex );
								if ( rewardOverride != null )
								{
									if ( rewardOverride.requiredCarrots > 0 )
									{
										carrotsRequired = rewardOverride.requiredCarrots;
									}
									
									if ( rewardOverride.rewards != null && rewardOverride.rewards.Count > 0 )
									{
										rewards = rewardOverride.rewards.ToArray();
									}
								}
							}
							
							m_RewardTiers.Add( new RewardTier( carrotsRequired, rewards ) );
						}
						
						// Only the first event in config order whose window contains now is used;
						// later overlapping events are ignored.
						break;
					}
					else if ( startTime < currentUTCTicks && startTime > mostRecentEventStartTime )
					{
						mostRecentEventStartTime = startTime;
						MostRecentEventID = data.EventID;
					}
				}
			}
			else // Test event. for testing purposes only.
			{
				// The test event needs at least one tuned event; its tiers sit at multiples of the
				// interval: 20, 40, 60, 80 and 100 carrots.
				if ( config.OrangeThroneEvents.Count > 0 )
				{
					// The test event uses -1 so it cannot be confused with 0, which means no
					// event.
					CurrentEventID = kDebugTestEventID;
					EventStartTime = DateTime.MinValue;
					EventEndTime = m_DebugTestEventEndTime;
					
					m_RewardTiers.Add( new RewardTier( kDebugTestEventRewardTeirIntervals * 1, kDebugTestEventRewardTier1 ) );
					m_RewardTiers.Add( new RewardTier( kDebugTestEventRewardTeirIntervals * 2, kDebugTestEventRewardTier2 ) );
					m_RewardTiers.Add( new RewardTier( kDebugTestEventRewardTeirIntervals * 3, kDebugTestEventRewardTier3 ) );
					m_RewardTiers.Add( new RewardTier( kDebugTestEventRewardTeirIntervals * 4, kDebugTestEventRewardTier4 ) );
					m_RewardTiers.Add( new RewardTier( kDebugTestEventRewardTeirIntervals * 5, kDebugTestEventRewardTier5 ) );
					
					SnowballDefeatedRewards = kDebugTestEventSnowballDefeatedRewards;
				}
			}
			
			// The request is asynchronous and skipped when no event is current; EventLevels is
			// only rebuilt when the response arrives.
			FetchOrangeThroneLevelIds();
			
			return true;
		}
		
		/// <summary>
		/// Gets any overrides given by the server for an event if any are present.
		/// </summary>
		/// <param name="eventID">The event ID to get the overrides for.</param>
		/// <returns>An overrides object or null if no overrides are given.</returns>
		private OrangeThroneEventOverride GetEventOverrides( long eventID )
		{
			if ( Singleton<GAEAppConfigService>.Instance.Model == null )
			{
				Log.Warning( "GetEventOverrides", "Trying to get event overrides when the app config model reference isn't set." );
				return null;
			}

			if ( Singleton<GAEAppConfigService>.Instance.Model.orangeThroneEventOverrides == null )
			{
				return null;
			}
			
			// Returns null when no override matches the event ID.
			return Singleton<GAEAppConfigService>.Instance.Model.orangeThroneEventOverrides.Find( delegate( OrangeThroneEventOverride o ) { return o.eventID == eventID; } );
		}

		/// <summary>
		/// Gets any overrides a server gave for rewards for an event.
		/// </summary>
		/// <param name="eventOverride">The event override to look in.</param>
		/// <param name="tierIndex">The tier index to look for.</param>
		/// <returns>An overrides object or null if no overrides are given.</returns>
		private OrangeThroneRewardTierOverride GetRewardOverride( OrangeThroneEventOverride eventOverride, int tierIndex )
		{
			if ( eventOverride == null || eventOverride.rewardOverrides == null )
			{
				return null;
			}
			
			return eventOverride.rewardOverrides.Find( delegate( OrangeThroneRewardTierOverride o ) { return o.index == tierIndex; } );
		}

		/// <summary>
		/// Build the level data for the orange throne event.
		/// </summary>
		public void BuildOrangeThroneLevels()
		{
			m_EventLevels.Clear();
			PuzzleLevelConfig.OrangeThroneLevelData config = ConfigAsset<PuzzleLevelConfig>.Instance.OrangeThroneLevels;
			
			for ( int levelIndex = 0, levelCount = config.LevelGroups.Count; levelIndex < levelCount; ++levelIndex )
			{
				LevelRuntime levelRuntime = new LevelRuntime();
				// Each level group supplies exactly one level of the event, chosen by the server
				// list or the debug override.
				int correctedLevelIndex = this.GetOrangeThroneLevelIndex( levelIndex );
				
				// A server index beyond the group's levels falls back to the group's first level
				// rather than failing the whole build.
				if ( correctedLevelIndex >= config.LevelGroups[levelIndex].Levels.Count )
				{
					Log.Error("BuildOrangeThroneLevels", "Server returned a level index out of bounds.  Defaulting to zero. Group: " + levelIndex + "Level: " + correctedLevelIndex);
					correctedLevelIndex = 0;
				}

				// Always pass true to makeTryAgainEnabled for orange throne (ignore config change)
				// These are configuration based, and to configure one level is to configure all.
				levelRuntime.Build( config.LevelGroups[levelIndex].Levels[correctedLevelIndex], null, levelIndex, levelIndex, levelIndex,
				                    ( levelIndex == 0 ), ( levelIndex == levelCount-1 ), false, true );
				levelRuntime.InitializePersistentData( new LevelSaveData() );

				m_EventLevels.Add( levelRuntime );
			}
		}

		/// <summary>
		/// Gets the correct level index for the event given a group index.
		/// </summary>
		/// <param name="levelGroup">The level group index to use when looking up the level index.</param>
		/// <returns>The correct index for the <paramref name="levelGroup"/>.</returns>
		private int GetOrangeThroneLevelIndex( int levelGroup )
		{
			// default to zero
			int levelIndex = 0;
			
			// if we've got an ID, use it
			if ( m_LevelIds != null && levelGroup >= 0 && levelGroup < m_LevelIds.Count )
			{
				levelIndex = m_LevelIds[levelGroup];
			}
			
			// debug!
			if ( DebugMenu.GetBool( "Orange Throne/Override Level Index", false ) )
			{
				string key = String.Format( kDebugMenuLevelTitle, levelGroup + 1 );
				levelIndex = DebugMenu.GetInt( key, 0 );
			}
			
			return levelIndex;
		}

		/// <summary>
		/// Rebuild the metadata for the live level runtimes.
		/// </summary>
		/// <returns>True if the metadata was rebuilt successfully.</returns>
		public bool RebuildAllMetadata()
		{
			for ( int i = 0; i < m_EventLevels.Count; ++i )
			{
				if ( !m_EventLevels[i].BuildMetadata() )
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Clear out the data but don't clear out the server-saved properties.
		/// Re-read all configuration.
		/// </summary>
		private bool Reinitialize()
		{
            IResourceManager resourceManager = GameSystems.Get<IResourceManager>();
			// Level metadata is only rebuilt once a resource manager exists.
			return Reinitialize(resourceManager != null);
		}
		
		private bool Reinitialize( bool rebuildMetaData )
		{
			// Build runs first so event IDs and tiers are current before the persistent data is
			// attached and listeners are told initialization is done.
			if ( !Build() )
			{
				return false;
			}
			
			// Rebuilds metadata for the level runtimes that already exist; Build does not replace
			// them, since new levels only arrive with the level ID response.
			if ( rebuildMetaData && !RebuildAllMetadata() )
			{
				return false;
			}
			
			if ( !InitializePersistentDataFromCurrentPlayerState() )
			{
				return false;
			}
			
			ZEventSystem.Raise( new OrangeThroneSystemInitializedEvent() );

			return true;
		}
		
		/// <summary>
		/// Initializes Orange Throne's persistent data from the currently logged-in user.
		/// </summary>
		/// <returns>True if the player state was initialized correctly.</returns>
		private bool InitializePersistentDataFromCurrentPlayerState()
		{
			PlayerStateDTO playerState = zCurrentUser.instance.GetPlayerStateDTO();
			if ( playerState == null )
			{
				Log.Error( "InitializePersistentDataFromCurrentPlayerState", "Current user has a null playerstate." );
				return false;
			}

			// Missing containers are created so m_PersistentData is never left null for a user who
			// has no Orange Throne data yet.
			if ( playerState.PlayerProgress == null )
			{
				playerState.PlayerProgress = new PlayerProgressSaveData();
			}

			if ( playerState.PlayerProgress.OrangeThrone == null )
			{
				playerState.PlayerProgress.OrangeThrone = new OrangeThroneSaveData();
			}
			
			if ( !InitializePersistentData( playerState.PlayerProgress.OrangeThrone ) )
			{
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Copy the user's persistent data to the local reference for hot edits and storing.
		/// </summary>
		/// <returns>True if the data was copied successfully.</returns>
		public bool InitializePersistentData( OrangeThroneSaveData saveData )
		{
			if ( saveData == null )
			{
				Log.Error( "InitializePersistentData", "Cannot initialize persistent data with a null save data object." );
				return false;
			}
			
			// Keeps a reference to the player state's save object, so every property setter here
			// edits the data that is later saved for the user.
			m_PersistentData = saveData;
			
			return true;
		}
		#endregion

		#region Event Listeners
		/// <summary>
		/// Register event listeners.
		/// </summary>
		private void RegisterEventListeners()
		{
			// User, login and save-data events only reattach the persistent data; app config and
			// server time events rebuild everything, since they change which event is live and its
			// overrides.
			m_EventBank.Add(
				ZEventBank.Listener< OfflineUserRestored >( this.ReinitializeProgressFromEvent ),
				ZEventBank.Listener< UnlockLevelsEvent >( this.ReinitializeProgressFromEvent ),
				ZEventBank.Listener< CParseOperationEvent >( this.OnParseEvent ),
				ZEventBank.Listener< GameStateLoadedSuccessEvent >( this.ReinitializeProgressFromEvent ),
				ZEventBank.Listener< leash.core.config.AppConfigLoadedEvent >( this.RebuildFromEvent ),
				ZEventBank.Listener< UserLoaded >( this.ReinitializeProgressFromEvent ),
                ZEventBank.Listener<leash.core.time.ServerTimeInitializedEvent>(this.RebuildFromEvent) );
		}
		
		/// <summary>
		/// Parse event listener.
		/// </summary>
		private void OnParseEvent( CParseOperationEvent e )
		{
			switch( e.Operation )
			{
			case CParseWrapper.EOperation.Login: // Logged in.
				// Only a login that actually succeeded, or save data that loaded, reattaches the
				// player's data.
				if ( CParseWrapper.IsLoggedIn )
				{
					ReinitializeProgressFromEvent();
				}
				break;
			case CParseWrapper.EOperation.SaveData: // Save data loaded.
				if ( e.Result )
				{
					ReinitializeProgressFromEvent();
				}
				break;
			}
		}
		
		/// <summary>
		/// Listener for a reset event to progress.
		/// </summary>
		private void ReinitializeProgressFromEvent( ZGameEvent e = null )
		{
			InitializePersistentDataFromCurrentPlayerState();
		}
		
		/// <summary>
		/// Listener for an app update.
		/// </summary>
		private void RebuildFromEvent( ZGameEvent e )
		{
			Reinitialize();
		}
		#endregion
		
		#region Server Methods
		private void FetchOrangeThroneLevelIds()
		{
			if ( CurrentEventID != 0 )
			{
				OrangeThroneLevelIds.GetOrangeThroneLevelIds( CurrentEventID, OnFetchOrangeThroneLevelIdsRespone );
			}
		}
		
		/// <summary>
		/// A response from the OrangeThroneLevelIds endpoint.
		/// </summary>
		/// <param name="levelIds"></param>
		private void OnFetchOrangeThroneLevelIdsRespone( List<int> levelIds )
		{
			// A null response keeps the previous level IDs and levels as they are.
			if ( levelIds != null )
			{
				m_LevelIds = levelIds;
				
				// re-build the levels
				BuildOrangeThroneLevels();
			}
			else
			{
				Log.Error( "OnFetchOrangeThroneLevelIdsRespone", "Could not get Orange Throne levels from server." );
			}
		}
		#endregion
		
		#region Debugging
		/// <summary>
		/// Set up debugging for the subsystem.
		/// </summary>
		private void PopulateDebugMenu()
		{
			DebugMenu.AddBool( "Orange Throne/Ignore Restrictions", false, DebugOnIgnoreRestrictionsToggled, false );
			DebugMenu.AddAction( "Orange Throne/Clear Event Progress", DebugClearEventProgress );
			DebugMenu.AddInt( "Orange Throne/Level", 1, 1, 5 );
			DebugMenu.AddAction( "Orange Throne/Unlock Event Level", DebugUnlockEventLevels );
			DebugMenu.AddInt( "Orange Throne/Value", 0, 0, 100 );
			DebugMenu.AddAction( "Orange Throne/Add Moves", DebugAddMoves );
			DebugMenu.AddAction( "Orange Throne/Remove Moves", DebugRemoveMoves );
			DebugMenu.AddAction( "Orange Throne/Add Carrots", DebugAddCarrots );
			
			// Debug pick the level.
			PuzzleLevelConfig.OrangeThroneLevelData config = ConfigAsset<PuzzleLevelConfig>.Instance.OrangeThroneLevels;
			DebugMenu.AddBool( "Orange Throne/Override Level Index", false, null, true );
			for ( int levelIndex = 0; levelIndex < config.LevelGroups.Count; ++levelIndex )
			{
				string key = String.Format( kDebugMenuLevelTitle, levelIndex + 1 );
				// One entry per group, ranged from 0 to that group's last level index.
				DebugMenu.AddInt( key, 0, 0, config.LevelGroups[levelIndex].Levels.Count - 1, null, true );
			}
		}
		
		/// <summary>
		/// Activate the test event.
		/// </summary>
		private void DebugActivateTestEvent( int unused )
		{
			if ( !m_DebugTestEventActive )
			{
				m_DebugTestEventActive = true;
				
				// Defaults to 60 minutes from the current server time.
				int duration = DebugMenu.GetInt( "Orange Throne/Test Event Duration", 60 );
				m_DebugTestEventEndTime = AppTime.ServerNow + new TimeSpan( 0, duration, 0 );
				
				// Progress is cleared with a saved ID of 0 first, so entering the map afterwards
				// treats the test event as a new event.
				ClearEventProgress( false ); // Reset progress, don't set the current event ID.
				Reinitialize();
			}
		}

		/// <summary>
		/// Allows Orange Throne to be active even if server isn't and
		/// vice versa.
		/// </summary>
		private void DebugOnIgnoreRestrictionsToggled( bool newValue )
		{
			m_DebugIgnoreRestrictions = newValue;
			Reinitialize();
		}
		
		/// <summary>
		/// Deletes all event progress that a player has and gives them back their stars.
		/// </summary>
		private void DebugClearEventProgress( int unused )
		{
			ClearEventProgress();

			zCurrentUser.instance.setBool( "HasSeenOrangeThroneIntroFTUE",             false, UserDataStore.LocalAndServer);
			zCurrentUser.instance.setBool( "HasSeenOrangeThroneExtraMovesFTUE",        false, UserDataStore.LocalAndServer);
			zCurrentUser.instance.setBool( "HasSeenOrangeThroneSnowballIntroFTUE",     false, UserDataStore.LocalAndServer);
			zCurrentUser.instance.setBool( "HasSeenOrangeThroneSnowballWinFTUE",       false, UserDataStore.LocalAndServer);
			zCurrentUser.instance.setBool( "HasSeenOrangeThroneSnowballLossFTUE",      false, UserDataStore.LocalAndServer);
			
			ZEventSystem.Raise( new UnlockLevelsEvent() );
		}
		
		/// <summary>
		/// Unlock stuff for the player.
		/// </summary>
		private void DebugUnlockEventLevels( int unused )
		{
			int gotoIndex = DebugMenu.GetInt( "Orange Throne/Level", 0 ) - 1;
			
			// Level index info.
			LevelsCompleted = Mathf.Clamp( gotoIndex, LevelsCompleted, m_EventLevels.Count );
			ZEventSystem.Raise( new UnlockLevelsEvent() );
		}
		
		/// <summary>
		/// Give the user some more moves.
		/// </summary>
		private void DebugAddMoves( int unused )
		{
			int amount = DebugMenu.GetInt( "Orange Throne/Value", 0 );
			AccumulatedMoves += amount;
			ZEventSystem.Raise( new IncrementDisplayEvent( zFriendFlixUser.GiftTypes.ExtraMoves, amount ) );
		}

		/// <summary>
		/// Take away a few moves.
		/// </summary>
		private void DebugRemoveMoves( int unused )
		{
			int amount = DebugMenu.GetInt("Orange Throne/Value", 0);
			// No lower bound: this can make the accumulated moves negative.
			AccumulatedMoves -= amount;
			ZEventSystem.Raise( new IncrementDisplayEvent( zFriendFlixUser.GiftTypes.ExtraMoves, -amount ) );
		}

		/// <summary>
		/// Give the user some more carrots.
		/// </summary>
		private void DebugAddCarrots( int unused )
		{
			int amount = DebugMenu.GetInt( "Orange Throne/Value", 0 );
			AccumulatedCarrots += amount;
			ZEventSystem.Raise( new IncrementDisplayEvent( zFriendFlixUser.GiftTypes.Carrots, amount ) );
		}
		#endregion
		
		private void SetLastPlayedLevelIndex()
		{
            IGameManager gameManager = leash.core.subsystems.SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
			if ( gameManager != null )
			{
				if ( gameManager.SelectedLevelRuntime != null )
				{
					LastPlayedLevelIndex = gameManager.SelectedLevelRuntime.OverallLevelIndex;
				}
			}
		}
	}
}
