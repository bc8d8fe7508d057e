/*
 * Runs a timed event in which up to three prize objects sit on levels ahead of the player's
 * furthest unlocked level, each with its own deadline. Initialize takes the first processed server
 * definition, rebuilds object states from the player's saved data, registers Process with
 * ZProcessor and listens for round-over events. CheckForChaseStart opens a new event when its
 * conditions hold, and OnRoundOver collects any prize on the finished level and grants it through
 * a coroutine. Process expires objects past their deadline and closes the event. Every state
 * change goes through SavePersistentData, which writes the list back into the shared DTO and saves
 * locally and to the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.ea.pets.model.proto;
using leash.core.config;
using leash.core.config.model;
using leash.core.logging;
using leash.core.network;
using leash.core.subsystems;
using leash.core.swrve;
using leash.core.time;
using leash.game;
using leash.game.chase;
using leash.game.localization;
using leash.game.progress;
using leash.game.ui;
using leash.game.usermanager;
using UnityEngine;

public class ChaseManager : ISubsystem, IChaseManager
{
	/// <summary>
	/// Fixed length of m_ChaseObjectInfos; StartNewChase also stops early if the server defines
	/// fewer objects.
	/// </summary>
	private const int kChasePrizeCount = 3;
	/// <summary>
	/// Compared against furthestLevel + 1, so overall index 20, the 21st level, is the first that
	/// qualifies.
	/// </summary>
	private const int kMinimumChaseStartLevel = 21;

	/// <summary>
	/// Stays null when no definition survives processing; CheckForChaseStart and
	/// TryToCollectPrizeAtLevel then do nothing.
	/// </summary>
	private ChaseEventDefinition m_ServerSettings;
	/// <summary>
	/// Always holds kChasePrizeCount entries after InitializePersistentData; list position is the
	/// object's rank.
	/// </summary>
	private List<ChaseObjectInfo> m_ChaseObjectInfos;
	private ZEventBank m_EventBank;
	/// <summary>
	/// Replaced on every qualifying round, so it becomes null again when that round collected
	/// nothing.
	/// </summary>
	private RewardSet m_PendingReward;

	/// <summary>
	/// Same instance as the player state's ChaseData, so edits here change the player state
	/// directly.
	/// </summary>
	private ChaseManagerDTO m_SavedData;

	/// <summary>
	/// Highest zone already pointed out, kept in memory only; -1 lets zone 0 qualify.
	/// </summary>
	private int m_HighestMaxPointOutZone = -1;
	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "ChaseManager");

	/// <summary>
	/// Determines if Max needs to point out the chase object in the interstitial screen
	/// </summary>
	public bool NeedMaxPointOut { get; set; }

	/// <summary>
	/// Set by StartNewChase and never reset here.
	/// </summary>
	public bool NewEventStarted { get; private set; }

	public bool HasAvailableReward
	{
		get { return m_PendingReward != null; }
	}

	public bool IsChaseActive
	{
		// Only entry 0 is read: StartNewChase activates from index 0 and EndAndCleanupCurrentChase
		// resets every entry, so Active, Expired or Collected there all count as an event in
		// progress.
		get { return m_ChaseObjectInfos[0].State != ChaseObjectState.Inactive; }
	}

	public bool HasCheckedForChaseOnLoad { get; set; }

	private LogEmitter Log
	{
		get { return s_Log; }
	}
	#region ISubsystem functions

	public Type[] GetDependencies()
	{
		return new Type[] { typeof(IUserManager), typeof(IGameManager), typeof(IGAEServiceSubsystem), typeof(ISwrve)};
	}

	public IEnumerator Initialize(SubsystemContainer container)
	{
		// The bank owns the round-over listener; Shutdown removes it.
		m_EventBank = new ZEventBank(ZEventBank.Listener<ProgressRoundOverCalculated>(OnRoundOver));
		NeedMaxPointOut = false;
		IGAEServiceSubsystem networkConfig = container.Get<IGAEServiceSubsystem>();
		IUserManager userManager = container.Get<IUserManager>();

		List<ChaseEventDefinition> definitions = networkConfig.AppConfig.chaseEventSettings;
		List<IDefinitionVariant> variants = ConfigUtilities.ConvertToVariants(definitions);
		// The delegate only casts each processed variant back to its definition type.
		List<ChaseEventDefinition> afterProcessingList = ConfigUtilities.ProcessDefinitionVariants(variants, delegate (IDefinitionVariant definitionVariant)
		{
			var oDefinition = (ChaseEventDefinition)definitionVariant;
			return oDefinition;
		});

		if (afterProcessingList != null && afterProcessingList.Count > 0)
		{
			m_ServerSettings = afterProcessingList[0];
		}

		PlayerStateDTO playerState = userManager.currentUser.GetPlayerStateDTO();
		// Player states saved without chase data get an empty DTO attached, so later saves include
		// it.
		if (playerState.ChaseData == null)
		{
			playerState.ChaseData = new ChaseManagerDTO();
		}
		InitializePersistentData(playerState.ChaseData);

		ZProcessor.Register(Process);

		DebugMenu.AddAction("Start Chase Event", CheatStartChase);

		yield return InitializeResult.Success;
	}

	public void Process()
	{
		if (m_ChaseObjectInfos.Count > 0)
		{
			for (int i = 0; i < m_ChaseObjectInfos.Count; i++)
			{
				// Each expired object is removed from the level, marked Expired and saved at once.
				if (m_ChaseObjectInfos[i].State == ChaseObjectState.Active && m_ChaseObjectInfos[i].Deadline < AppTime.Now)
				{
					//expired
					RemoveChaseObjectEvent eventToSend = new RemoveChaseObjectEvent(m_ChaseObjectInfos[i].LevelIndex);
					ZEventSystem.Raise(eventToSend);
					m_ChaseObjectInfos[i].State = ChaseObjectState.Expired;
					SavePersistentData("Chase Object Expired");
				}
			}
			// Ends when the last object expired, or when none remain Active, for example
			// Collected, Expired, Collected. The IsChaseActive check keeps an already inactive
			// event from being ended and saved again each call.
			if (m_ChaseObjectInfos[m_ChaseObjectInfos.Count - 1].State == ChaseObjectState.Expired
				|| (IsChaseActive && m_ChaseObjectInfos.TrueForAll(c => c.State != ChaseObjectState.Active)))
			{
				EndAndCleanupCurrentChase();
			}
		}
	}

	public void Shutdown()
	{
		ZProcessor.Unregister(Process);
		if (m_EventBank != null)
		{
			m_EventBank.RemoveAll();
			m_EventBank = null;
		}
	}

	#endregion// ISubsystem functions

	public void OnRoundOver(ProgressRoundOverCalculated e)
	{
		if (e.m_LevelRuntime.HasProgress && !e.m_LevelRuntime.IsChallengeLevel)
		{
			int levelIndex = e.m_LevelRuntime.OverallLevelIndex;
			int rewardIndex;
			// Marks the object Collected and saves before anything is granted; the grant runs
			// afterwards.
			m_PendingReward = TryToCollectPrizeAtLevel(levelIndex, out rewardIndex);
			if (m_PendingReward != null)
			{
				// StartCoroutine needs a MonoBehaviour host, and this class is not one, so
				// ZProcessor's instance runs it.
				MonoSingleton<ZProcessor>.Instance.StartCoroutine(GiveRewardToPlayer(rewardIndex, levelIndex,  m_PendingReward));
			}
		}
	}

	public void CheckForChaseStart()
	{
		if (m_ServerSettings != null)
		{
			IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
			int furthestLevel = playerProgress.GetFurthestUnlockedLevel().OverallLevelIndex;
			int maxObjectCount = m_ServerSettings.chaseObjects.Count;
			// Uses the last definition's offset as the farthest placement: furthest 30 with offset
			// 5 gives 35, which must be below totalLevelCount.
			int objectHighestPossibleIndex = furthestLevel + m_ServerSettings.chaseObjects[maxObjectCount - 1].levelOffset;
			int totalLevelCount = playerProgress.GetTotalAvailableLevelCount();

			//check if chase isn't active and event is within time and no events will appear after you reach the last level
			if (!IsChaseActive && AppTime.Now > m_ServerSettings.startTime && AppTime.Now < m_ServerSettings.endTime && furthestLevel+1 >= kMinimumChaseStartLevel
				&& objectHighestPossibleIndex < totalLevelCount && m_SavedData.LastSeenChaseID != m_ServerSettings.eventId)
			{
				// Reached only with no event in progress, the time inside the server window,
				// furthest index at least 20, room for every object, and an event id that differs
				// from the last one started, so a finished event is never restarted.
				StartNewChase(m_ServerSettings.eventId);
			}
		}
	}

	public void ShowCollectRewardPopup()
	{
		if (m_PendingReward != null)
		{
			// Queues the popup but leaves m_PendingReward set.
			GameObject dialogObj = Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.ChaseDialog);
			if (dialogObj != null)
			{
				UIChaseDialog chaseDialog = dialogObj.GetComponent<UIChaseDialog>();
				if (chaseDialog != null)
				{
					chaseDialog.SetupForCollect(m_PendingReward);
				}
			}
		}
	}

	/// <summary>
	/// Reports the first Active object in rank order; timeLeft is negative if read after the
	/// deadline but before Process expires it.
	/// </summary>
	public bool GetNextLevelAndTimer(out int levelIndex, out TimeSpan timeLeft)
	{
		for (int i = 0; i < m_ChaseObjectInfos.Count; i++)
		{
			if (m_ChaseObjectInfos[i].State == ChaseObjectState.Active)
			{
				levelIndex = m_ChaseObjectInfos[i].LevelIndex;
				timeLeft = m_ChaseObjectInfos[i].Deadline - AppTime.Now;
				return true;
			}
		}
		levelIndex = 0;
		timeLeft = new TimeSpan();
		return false;
	}

	/// <summary>
	/// Gets the chase info by index, so you can iterate through it
	/// </summary>
	/// <param name="which">index into chase info array</param>
	/// <returns>Chase object reference or null if not found</returns>
	public ChaseObjectInfo GetChaseInfo(int which)
	{
		if (which >= 0 && which < m_ChaseObjectInfos.Count)
		{
			return m_ChaseObjectInfos[which];
		}
		else
		{
			return null;
		}
	}

	public ChaseObjectInfo GetChaseInfoAtLevel(int levelIndex)
	{
		for (int i = 0; i < m_ChaseObjectInfos.Count; i++)
		{
			if (m_ChaseObjectInfos[i].State == ChaseObjectState.Active && m_ChaseObjectInfos[i].LevelIndex == levelIndex)
			{
				return m_ChaseObjectInfos[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Only an Active object on exactly this level matches; on no match objectIndex is -1 and null
	/// is returned.
	/// </summary>
	public RewardSet TryToCollectPrizeAtLevel(int levelIndex, out int objectIndex)
	{
		if (m_ServerSettings != null)
		{
			for (int i = 0; i < m_ChaseObjectInfos.Count && i < m_ServerSettings.chaseObjects.Count; i++)
			{
				if (m_ChaseObjectInfos[i].State == ChaseObjectState.Active && m_ChaseObjectInfos[i].LevelIndex == levelIndex)
				{
					objectIndex = i;
					List<RewardItem> rewards;
					// HasCompletedOneChase is set only when an event ends, so fixed first-time
					// rewards apply to every object in the player's first event.
					if (!m_SavedData.HasCompletedOneChase && m_ServerSettings.chaseObjects[i].firstTimeReward != null
						&& m_ServerSettings.chaseObjects[i].firstTimeReward.Count > 0)
					{
						//give specificed first time chase rewards
						rewards = new List<RewardItem>();
						for (int j = 0; j < m_ServerSettings.chaseObjects[i].firstTimeReward.Count; j++)
						{
							rewards.Add(new RewardItem(m_ServerSettings.chaseObjects[i].firstTimeReward[j]));
						}
					}
					else
					{
						//give random chase rewards
						rewards = ChooseRandomRewards(i);
					}
					
					// Removal event, Collected state and save happen together so the object cannot
					// be collected twice.
					RewardSet rewardReturn = new RewardSet(rewards, "#ChaseCollectMessage");
					RemoveChaseObjectEvent eventToSend = new RemoveChaseObjectEvent(m_ChaseObjectInfos[i].LevelIndex);
					ZEventSystem.Raise(eventToSend);
					m_ChaseObjectInfos[i].State = ChaseObjectState.Collected;
					SavePersistentData("Collected Chase Prize");
					return rewardReturn;
				}
			}
		}
		objectIndex = -1;
		return null;
	}

	/// <summary>
	/// Places each object at furthestLevel plus its offset and gives it a deadline estimated from
	/// play time, capped by latestPossibleDeadline.
	/// </summary>
	private void StartNewChase(int id)
	{
		IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
		IPlayerLives playerLives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
		int furthestLevel = playerProgress.GetFurthestUnlockedLevel().OverallLevelIndex;
		for (int i = 0; i < kChasePrizeCount && i < m_ServerSettings.chaseObjects.Count; i++)
		{
			m_ChaseObjectInfos[i].State = ChaseObjectState.Active;
			m_ChaseObjectInfos[i].Rank = i;
			m_ChaseObjectInfos[i].LevelIndex = furthestLevel + m_ServerSettings.chaseObjects[i].levelOffset;
			//calculate the number of total extra time needed based on all levels
			float secondsNeeded = 0;
			// Sums addLifeTime / win rate over every level from furthest through the object's
			// level inclusive. Example: offset 2, three levels at 0.5 and addLifeTime 1800 give
			// 10800 s; 5 lives subtract 9000, leaving 1800; multiplier 2 gives 3600 s, one hour.
			for (int j = furthestLevel; j < m_ChaseObjectInfos[i].LevelIndex+1; j++)
			{
				LevelRuntime levelRuntime = playerProgress.GetLevelFromOverallIndex(j, true);
				if (levelRuntime != null)
				{
					// Levels with no positive expected win rate count as 0.5, adding two life
					// refills each.
					float expectedWinPercentage = 0.5f;
					if (levelRuntime.Metadata.ExpectedWinPercentage > 0)
					{
						expectedWinPercentage = levelRuntime.Metadata.ExpectedWinPercentage;
					}
					secondsNeeded += (1.0f / expectedWinPercentage) * playerLives.addLifeTime;
				}
			}
			// Current lives cover part of the time, so the total can go negative and the deadline
			// lands in the past, letting Process expire it at once.
			secondsNeeded -= playerLives.lives * playerLives.addLifeTime;
			//add in some leeway for the timer
			secondsNeeded *= m_ServerSettings.chaseObjects[i].timerMultiplier;

			DateTime startingTimer = AppTime.Now.AddSeconds(secondsNeeded);
			m_ChaseObjectInfos[i].Deadline = startingTimer > m_ServerSettings.latestPossibleDeadline ? 
				m_ServerSettings.latestPossibleDeadline : startingTimer;
		}

		if (m_ServerSettings.allUseSameTimer)
		{
			//copy the last chase timer to the rest of them if the settings say to do so
			for (int i = 0; i < m_ChaseObjectInfos.Count-1; i++)
			{
				// Copies the deadline of the list's final entry, index 2, to the others.
				m_ChaseObjectInfos[i].Deadline = m_ChaseObjectInfos[m_ChaseObjectInfos.Count-1].Deadline;
			}
		}

		// Recording the id blocks CheckForChaseStart from reopening this event.
		m_SavedData.LastSeenChaseID = id;
		SavePersistentData("Started Chase Event");
		NewEventStarted = true;
	}

	private void CheatStartChase(int dummy)
	{
		if (IsChaseActive == false)
		{
			// Widens the in-memory cap to 14 days from now; the random id avoids the
			// LastSeenChaseID check.
			m_ServerSettings.latestPossibleDeadline = AppTime.Now + new TimeSpan(14, 0, 0, 0);
			StartNewChase(UnityEngine.Random.Range(0, int.MaxValue));
			Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.ChaseDialog);
		}
	}

	/// <summary>
	/// Picks rewards from weight tables chosen by the furthest unlocked chapter; an out-of-range
	/// prize or chapter yields an empty list, and the object is still collected.
	/// </summary>
	private List<RewardItem> ChooseRandomRewards(int whichPrize)
	{
		List<RewardItem> rewards = new List<RewardItem>();
		int furthestChapter = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().
			GetFurthestUnlockedChapter().ChapterIndex;

		List<ChaseObjectDefinition> chaseObjects = m_ServerSettings.chaseObjects;
		if (whichPrize < 0 || whichPrize >= chaseObjects.Count)
		{
			Log.Warning("ChooseRandomRewards", "prize index is outside of chase objects range");
			return rewards;
		}
		
		ChaseObjectDefinition chaseObject = chaseObjects[whichPrize];
		List<ChasePerZoneData> chaseObjectChasePerZoneData = chaseObject.rewardPerZoneWeights;
		if (furthestChapter < 0 || furthestChapter >= chaseObjectChasePerZoneData.Count)
		{
			Log.Warning("ChooseRandomRewards", "chase object does not have any weights for the curent maxLevel levelSetIndex ({0})", furthestChapter);
			return rewards;
		}

		ChasePerZoneData furthestZoneData = chaseObjectChasePerZoneData[furthestChapter];
		// Count weights are zero-based, so drawn index 0 means one reward.
		int numRewards = AIUtils.RandomWeightedIndex(furthestZoneData.rewardCountWeights) + 1;
		for (int j = 0; j < numRewards; j++)
		{
			// Each reward type is drawn independently, so duplicates are possible.
			int whichRewardIndex = AIUtils.RandomWeightedIndex(furthestZoneData.rewardTypeWeights);
			RewardItem chosenReward = new RewardItem(m_ServerSettings.rewardTypes[whichRewardIndex]);
			rewards.Add(chosenReward);
		}
		return rewards;
	}
	/// <summary>
	/// Coin gifts are awaited one by one and may fail; other gifts are accepted directly and count
	/// as successful. Failures show a dialog and the loop continues.
	/// </summary>
	private IEnumerator GiveRewardToPlayer(int objectIndex, int levelIndex, RewardSet reward)
	{
		Dictionary<zFriendFlixUser.GiftTypes, int> telemetryRewardList = new Dictionary<zFriendFlixUser.GiftTypes, int>();

		foreach (RewardItem gift in reward.allowedItems)
		{
			string sSource = "ChaseReward";
			bool bSuccess = true;

			if (gift.m_GiftType == zFriendFlixUser.GiftTypes.Coins)
			{
				zFriendFlixUser.CAsyncOperationResult oResult = new zFriendFlixUser.CAsyncOperationResult();
				yield return MonoSingleton<ZProcessor>.Instance.StartCoroutine(zFriendFlixUser.AcceptGiftCoinsAsync(oResult, gift.m_ItemId, true, sSource));
				bSuccess = oResult.Success;
			}
			else
			{
				zFriendFlixUser.acceptGift(gift.m_GiftType, gift.m_Quantity, true, sSource, true);
			}
			
			if (bSuccess)
			{
				// Telemetry sums quantities per gift type over successful grants only.
				if (telemetryRewardList.ContainsKey(gift.m_GiftType))
				{
					telemetryRewardList[gift.m_GiftType] += gift.m_Quantity;
				}
				else
				{
					telemetryRewardList.Add(gift.m_GiftType, gift.m_Quantity);
				}
			}
			else
			{
				ZEventSystem.Raise(new DisplayOkSystemDialog(PetsLocalization.Get("strings", "#UI_ConnectionRequiredTitle"), PetsLocalization.Get("strings", "#Failed_Treasure_Reward"), String.Empty));
			}
		}

		// objectIndex + 1 reports the object as one-based.
		AnalyticsService.LogCustomEvent_ChaseObjectCaught(objectIndex + 1, levelIndex, telemetryRewardList);

		// Needs every entry Collected; events mixing expired and collected objects are ended by
		// Process instead.
		if (HaveAllRewardsBeenCollected())
		{
			EndAndCleanupCurrentChase();
		}
		yield break;
	}

	private bool HaveAllRewardsBeenCollected()
	{
		bool hasAllPrizes = true;
		foreach (ChaseObjectInfo chaseInfo in m_ChaseObjectInfos)
		{
			if (chaseInfo.State != ChaseObjectState.Collected)
			{
				hasAllPrizes = false;
				break;
			}
		}
		return hasAllPrizes;
	}

	private void EndAndCleanupCurrentChase()
	{
		for (int i = 0; i < m_ChaseObjectInfos.Count; i++)
		{
			m_ChaseObjectInfos[i].State = ChaseObjectState.Inactive;
		}
		// Set however the event ended, including expiry, which switches later events to random
		// rewards.
		m_SavedData.HasCompletedOneChase = true;
		SavePersistentData("Chase Event Completed");
	}

	public void DetermineIfMaxShouldPointOutObject(int currentZoneIndex)
	{
		NeedMaxPointOut = false;
		if (IsChaseActive)
		{
			IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
			int maxZoneOfActiveChaseObject = -1;
			//find first active chase object
			for (int i = 0; i < m_ChaseObjectInfos.Count; i++)
			{
				if (m_ChaseObjectInfos[i].State == ChaseObjectState.Active)
				{
					// Uses the first Active object in rank order only.
					LevelRuntime runtimeInfo = playerProgress.GetLevelFromOverallIndex(m_ChaseObjectInfos[i].LevelIndex, true);
					//set its zone
					maxZoneOfActiveChaseObject = runtimeInfo.ContainingChapter.ChapterIndex;
					break;
				}
			}
			//if the zones match and this is the first max point out for this zone
			if (maxZoneOfActiveChaseObject == currentZoneIndex && m_HighestMaxPointOutZone < maxZoneOfActiveChaseObject)
			{
				// Points out once per zone and only for rising zones: after zone 2, zone 2 again
				// gives false, zone 3 gives true.
				m_HighestMaxPointOutZone = maxZoneOfActiveChaseObject;
				NeedMaxPointOut = true;
			}
		}
	}

	/// <summary>
	/// Always builds kChasePrizeCount entries; saved entries beyond that are ignored, missing ones
	/// stay default.
	/// </summary>
	private void InitializePersistentData(ChaseManagerDTO persistentData)
	{
		m_SavedData = persistentData;
		m_ChaseObjectInfos = new List<ChaseObjectInfo>(kChasePrizeCount);
		for (int i = 0; i < kChasePrizeCount; i++)
		{
			m_ChaseObjectInfos.Add(new ChaseObjectInfo());
		}

		for (int i = 0; i < m_SavedData.ChaseObjects.Count && i < m_ChaseObjectInfos.Count; i++)
		{
			m_ChaseObjectInfos[i].Rank = i;
			m_ChaseObjectInfos[i].State = (ChaseObjectState)m_SavedData.ChaseObjects[i].State;
			m_ChaseObjectInfos[i].LevelIndex = m_SavedData.ChaseObjects[i].LevelIndex;
			// Deadlines are saved as ticks and rebuilt from them; rank comes from list position,
			// not saved data.
			m_ChaseObjectInfos[i].Deadline = new DateTime(m_SavedData.ChaseObjects[i].Deadline);
		}
	}

	private void SavePersistentData(string savePointID)
	{
		// Rewrites the whole list each time, so the saved order matches the in-memory ranks.
		m_SavedData.ChaseObjects.Clear();

		for (int i = 0; i < m_ChaseObjectInfos.Count; i++)
		{
			ChaseObjectDTO chaseData = new ChaseObjectDTO();
			chaseData.LevelIndex = m_ChaseObjectInfos[i].LevelIndex;
			chaseData.Deadline = m_ChaseObjectInfos[i].Deadline.Ticks;
			chaseData.State = (int)m_ChaseObjectInfos[i].State;
			m_SavedData.ChaseObjects.Add(chaseData);
		}

		ICurrentUser currentUser = SubsystemContainerSingleton<GameSystems>.Get<IUserManager>().currentUser;
		currentUser.GetPlayerStateDTO().ChaseData = m_SavedData;
		// savePointID only labels this save.
		currentUser.save(UserDataStore.LocalAndServer, savePointID);
	}
}
