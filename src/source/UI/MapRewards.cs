/*
 * Builds lookup tables of per-level and per-chapter map rewards from a sibling MapRewardsData
 * component, and rebuilds them whenever a catalog download event arrives while enabled.
 * CalcMapRewardInfoForLevelIndex builds a MapRewardInfo for a saga map level or an orange throne
 * tier. The isMapReward checks decide whether that info is earned, unlocked or disabled, and
 * collectMapReward grants its items in a coroutine. Saga map collection is stored as
 * "level-reward" keys in the user's CollectedMapRewards string list, while orange throne
 * collection is tracked by the orange throne system. The static instance is set in Awake and
 * cleared by a shutdown hook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using leash.game.localization;

public class MapRewards : leash.core.behaviour.BaseBehaviour
{
	/// <summary>
	/// Set in Awake and cleared at shutdown; the static getFirstUncollectedRewardIndex calls
	/// through it, so that method needs a live instance.
	/// </summary>
	public static MapRewards instance { get; private set; }

	// Map Rewards
	private Dictionary<int, LevelMapReward> m_LevelDict;
	/// <summary>
	/// Both tables are keyed by one-based numbers from config: lookups pass level index + 1 and
	/// ChapterIndex + 1. When config repeats a key, the later entry wins.
	/// </summary>
	private Dictionary<int, EndChapterReward> m_ChapterDict;

	/// <summary>
	/// Holds the catalog listener only while enabled; OnDisable removes it.
	/// </summary>
	private ZEventBank m_EventBank;

	/// <summary>
	/// Sibling component reloaded by CreateMapRewardTable; its default end-chapter list is read per
	/// reward slot.
	/// </summary>
	protected leash.game.MapRewardsData Data = null;

	/// <summary>
	/// True from the start of item granting in tryCollectMapReward until the coroutine finishes;
	/// stays false when the reward was already collected or has no items.
	/// </summary>
	public bool CollectInProgress { get; private set; }

	public MapRewards()
		: base(leash.core.logging.LogGroups.Game, "MapRewards")
	{ }

	void Awake()
	{
		instance = this;

		// Clears the static reference at shutdown so it no longer points at this component.
		var subsysLifecycle = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.core.shutdown.IShutdownHook> ();
		subsysLifecycle.AddHook (
			() =>
			{
				instance = null;
			}
		);

		// Built in Awake so lookups work before any catalog event arrives; OnCatalogDownloaded
		// rebuilds it later.
		CreateMapRewardTable();
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			new ZEventBank.ListenerSet[]
			{
				ZEventBank.Listener<leash.core.config.CatalogDownloadedEvent>(OnCatalogDownloaded),
			});
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	// Get a map reward
	public LevelMapReward FindLevelMapReward( int nLevel )
	{
		LevelMapReward oReward;
		// TryGetValue leaves oReward null when the level has no entry, so callers get null instead
		// of an exception.
		m_LevelDict.TryGetValue(nLevel, out oReward);
		return oReward;
	}

	public EndChapterReward FindEndChapterReward( int nChapter )
	{
		EndChapterReward oReward;
		m_ChapterDict.TryGetValue(nChapter, out oReward);
		return oReward;
	}

	/// <summary>
	/// rewardIndex selects one of several reward slots defined for the same level or tier. For saga
	/// maps, the level's own slot and, on a chapter's last level, the end-chapter slot are merged
	/// into one info. Returns an info with no items when progress gates the reward. Returns null
	/// only when an orange throne tier has no rewards.
	/// </summary>
	public MapRewardInfo CalcMapRewardInfoForLevelIndex(MapRewardType type, int nLevelIndex, int rewardIndex, bool bCheckLevelProgress)
	{
		if ( rewardIndex < 0 )
		{
			Log.Assert(false, "CalcMapRewardInfoForLevelIndex", "rewardIndex is less than 0. Make sure we have rewards defined for chapter ending with Level: {0}", nLevelIndex);
		}

		MapRewardInfo oInfo = new MapRewardInfo();
		oInfo.m_Type = type;
		oInfo.m_LevelIndex = nLevelIndex;
		oInfo.m_RewardIndex = rewardIndex;

		if (type == MapRewardType.SagaMap)
		{
			// Config levels are one-based: overall index 4 looks up the entry whose m_Level is 5.
			LevelMapReward oReward = FindLevelMapReward(nLevelIndex+1);

			leash.game.progress.IPlayerProgress player = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress>();
			int nLastCompleted = player.GetLastCompletedLevelIndex();

			// With progress checking on, a reward that requires completion yields no items until
			// the last completed index reaches nLevelIndex - 1. For example, for index 10 a last
			// completed index of 9 passes, while 8 returns the empty info.
			if (bCheckLevelProgress && (oReward != null) && (nLastCompleted < (nLevelIndex-1)) && (oReward.m_RequiresLevelComplete))
			{
				return oInfo;
			}

			// A slot beyond the configured count adds nothing here, so the list stays empty unless
			// end-chapter rewards add to it.
			if (oReward != null && oReward.m_RewardInfos.Count > rewardIndex)
			{
				foreach (RewardItem gift in oReward.m_RewardInfos[rewardIndex].m_Rewards)
				{
					oInfo.m_Rewards.Add(gift);
				}
				foreach (MapRewardRequirement req in oReward.m_RewardInfos[rewardIndex].m_AdditionalRequirements)
				{
					oInfo.m_AdditionalRequirements.Add(req);
				}
			}

			leash.game.progress.LevelRuntime level = player.GetLevelFromOverallIndex(nLevelIndex, true);
			if (level != null && level.IsLastLevelInChapter)
			{
				MapRewardInfo endChapterReward = new MapRewardInfo();
				// Starts from the default slot for this index, if one exists; a chapter-specific
				// slot below replaces it, so specific config wins.
				if (Data.m_DefaultEndChapterReward.Count > rewardIndex)
				{
					endChapterReward = Data.m_DefaultEndChapterReward[rewardIndex];
				}

				EndChapterReward specificChapterReward = FindEndChapterReward(level.ContainingChapter.ChapterIndex+1);
				if (specificChapterReward != null && specificChapterReward.m_RewardInfos.Count > rewardIndex)
				{
					endChapterReward = specificChapterReward.m_RewardInfos[rewardIndex];
				}

				if (endChapterReward != null)
				{
					foreach (RewardItem gift in endChapterReward.m_Rewards)
					{
						oInfo.m_Rewards.Add(gift);
					}
					foreach (MapRewardRequirement req in endChapterReward.m_AdditionalRequirements)
					{
						oInfo.m_AdditionalRequirements.Add(req);
					}
				}
			}
		}
		else if (type == MapRewardType.OrangeThroneMap)
		{
			var orangeThrone = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IOrangeThroneSystem>();
			string[] rewards = null;
			if (orangeThrone.HasDefeatedSnowball && !orangeThrone.HasCollectedSnowballDefeatedRewards)
			{
				// If we've defeated the snowball, but haven't taken the defeated rewards, show those rewards first,
				// even though they're index 0.
				rewards = orangeThrone.SnowballDefeatedRewards;
				// Flags this info so hasCollectedMapReward and tryCollectMapReward use the
				// defeated-rewards state instead of the tier counter.
				oInfo.m_IsFromDefeatingSnowball = true;
			}
			else
			{
				// No tier at this index: the caller receives null rather than an empty info.
				rewards = orangeThrone.GetTierRewardsFromTierIndex(rewardIndex);
				if (rewards == null)
				{
					return null;
				}

				// Tier rewards are gated by a carrot count, which isMapRewardEarned compares with
				// the accumulated carrots.
				oInfo.m_AdditionalRequirements.Add(
					new MapRewardRequirement(
						MapRewardRequirement.RequirementType.Carrots,
						orangeThrone.GetCarrotsNeededForRewardTierIndex(rewardIndex)
					)
				);
			}

			for (int i = 0; i < rewards.Length; i++)
			{
				oInfo.m_Rewards.Add(new RewardItem(rewards[i]));
			}
		}

		return oInfo;
	}

	/// <summary>
	/// Virtual so DebugMapRewards can supply a fixed count. Returns the total stars of the whole
	/// containing chapter, not of this level alone.
	/// </summary>
	public virtual int GetStarsCollected(int levelIndex)
	{
		leash.game.progress.LevelRuntime level = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress>().GetLevelFromOverallIndex(levelIndex, true);
		return level.ContainingChapter.GetTotalStarsInChapter();
	}

	public bool isMapRewardEarned(MapRewardInfo info)
	{
		// The debug toggle makes every reward count as earned, even one with no items.
		if (DebugMenu.GetBool("Map/Unlock Map Rewards", false))
		{
			return true;
		}

		// An info with no items is never earned.
		if (info.m_Rewards.Count <= 0)
		{
			return false;
		}

		foreach (MapRewardRequirement req in info.m_AdditionalRequirements)
		{
			// Star and invite requirements must all pass; the first failing one returns false.
			switch (req.m_Requirement)
			{
				case MapRewardRequirement.RequirementType.StarCount:
					int starsCollected = GetStarsCollected(info.m_LevelIndex);
					if (starsCollected < req.m_Parameter)
					{
						return false;
					}
					break;
				case MapRewardRequirement.RequirementType.InviteFriends:
					// Invite count is read from user data and defaults to 0 when unset.
					int numInvitedFriends = zCurrentUser.instance.getInt("InvitedFriendsCount", 0, UserDataStore.LocalAndServer);
					if (numInvitedFriends < req.m_Parameter)
					{
						return false;
					}
					break;
				case MapRewardRequirement.RequirementType.Carrots:
					var orangeThrone = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IOrangeThroneSystem>();
					// Returns at once on a carrot requirement, so requirements listed after it are
					// not checked.
					return orangeThrone.AccumulatedCarrots >= req.m_Parameter;
			}
		}

		return true;
	}

	public bool isMapRewardUnlocked(MapRewardInfo info)
	{
		if (info.m_Type == MapRewardType.SagaMap)
		{
			leash.game.progress.IPlayerProgress progress = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress>();
			leash.game.progress.ChapterRuntime unlockedChapter = progress.GetFurthestUnlockedChapter();

			// Unlocked when the last level of the furthest unlocked chapter is at or past this
			// level. For example, a chapter ending at index 19 unlocks every index up to 19.
			return (unlockedChapter.LastLevel.OverallLevelIndex >= info.m_LevelIndex);
		}
		else
		{
			return true; // Unimplemented
		}
	}

	public bool isMapRewardDisabled(MapRewardInfo info)
	{
		if (info.m_Type == MapRewardType.SagaMap)
		{
			leash.game.progress.IPlayerProgress player = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IPlayerProgress>();
			leash.game.progress.LevelRuntime level = player.GetLevelFromOverallIndex(info.m_LevelIndex, true);
			if (level != null)
			{
				// Only chapter-specific config carries the disabled flag; levels without such an
				// entry are never disabled.
				EndChapterReward specificChapterReward = FindEndChapterReward(level.ContainingChapter.ChapterIndex + 1);
				if (specificChapterReward != null)
				{
					return specificChapterReward.isDisabled;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Grants items in order. Coin gifts wait for an async result; other gifts are accepted
	/// directly and counted as successful. Each successful item appends this reward's key to the
	/// collected list and saves locally and to the server. A failed item shows a connection dialog
	/// and the loop moves on to the next item.
	/// </summary>
	private IEnumerator tryCollectMapReward(MapRewardInfo info)
	{
		// Already collected or empty rewards exit before CollectInProgress is set.
		if (hasCollectedMapReward(info))
			yield break;
		if (info.m_Rewards.Count <= 0)
			yield break;

		CollectInProgress = true;

		var uiGlobal = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.ui.IUIGlobal>();
		Dictionary<zFriendFlixUser.GiftTypes, int> telemetryRewardList = new Dictionary<zFriendFlixUser.GiftTypes, int>();
		foreach (RewardItem gift in info.m_Rewards)
		{
			bool bSuccess = true;
			// The source tag uses the one-based level number; for example, level index 4 gives
			// "MapReward5".
			string sSource = "MapReward"+(info.m_LevelIndex+1);
			if (gift.m_GiftType == zFriendFlixUser.GiftTypes.Coins)
			{
				zFriendFlixUser.CAsyncOperationResult oResult = new zFriendFlixUser.CAsyncOperationResult();
				yield return StartCoroutine(
					zFriendFlixUser.AcceptGiftCoinsAsync(
						oResult, gift.m_ItemId, true, sSource ));
				bSuccess = oResult.Success;
			}
			else
			{
				zFriendFlixUser.acceptGift(gift.m_GiftType, gift.m_Quantity, true, sSource, true);
			}

			if (bSuccess)
			{
				// Records this reward as collected
				var cListString = zCurrentUser.instance.getListString("CollectedMapRewards");
				string uniqueKeyForReward = getCollectedMapRewardKey(info.m_LevelIndex, info.m_RewardIndex);
				cListString.Add(uniqueKeyForReward);
				zCurrentUser.instance.setListString("CollectedMapRewards", cListString, UserDataStore.LocalAndServer);
				zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Collected Map Reward");

				// Add this to the list of collected rewards for the event we will log for Telemetry
				int nPrevQuantity;
				// TryGetValue yields 0 for a gift type not seen yet, so quantities of repeated
				// types add up.
				telemetryRewardList.TryGetValue(gift.m_GiftType, out nPrevQuantity);
				telemetryRewardList[gift.m_GiftType] = nPrevQuantity + gift.m_Quantity;

				if (info.m_Type == MapRewardType.OrangeThroneMap)
				{
					// Doober up the prize
					var doober = uiGlobal.CreateDoober(gift.m_GiftType, gift.m_Quantity);
					if (doober != null)
					{
						doober.Launch(DooberBehavior.Single);
						// Waits between doobers so each one launches separately.
						yield return new WaitForSeconds(zFriendFlixUser.kDooberSpawnInterval);
					}
				}
			}
			else
			{
				// Failed to get the item from the network
				ZEventSystem.Raise(
					new DisplayOkSystemDialog(
						PetsLocalization.Get("strings", "#UI_ConnectionRequiredTitle"),
						PetsLocalization.Get("strings", "#Failed_Treasure_Reward"),
						string.Empty
					)
				);
			}
		}

		// Orange throne progress advances after the loop whether or not each item succeeded.
		if (info.m_Type == MapRewardType.OrangeThroneMap)
		{
			var orangeThrone = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IOrangeThroneSystem>();
			if (info.m_IsFromDefeatingSnowball)
			{
				orangeThrone.OnSnowballDefeatedRewardsCollected();
			}
			else
			{
				orangeThrone.OnRewardTierCollected();
			}
			AnalyticsService.LogCustomEvent_OrangeThroneReward(info.m_IsFromDefeatingSnowball, info.m_RewardIndex, telemetryRewardList);
		}
		else
		{
			AnalyticsService.LogCustomEvent_FeatureInteraction("RoadsideRewards", "SagaMap", "Accept", telemetryRewardList);
		}

		CollectInProgress = false;
		yield break;
	}

	public void collectMapReward(MapRewardInfo info)
	{
		// The coroutine runs on this component, so disabling or destroying it stops collection
		// partway through.
		StartCoroutine(tryCollectMapReward(info));
	}

	/// <summary>
	/// Saga map rewards are checked against the user's collected-key list; orange throne rewards
	/// are checked against the orange throne system.
	/// </summary>
	public static bool hasCollectedMapReward(MapRewardInfo info)
	{
		if (info.m_Type == MapRewardType.SagaMap)
		{
			List<string> cListString = zCurrentUser.instance.getListString("CollectedMapRewards");
			if (cListString == null)
			{
				return false;
			}
			string uniqueKeyForReward = getCollectedMapRewardKey(info.m_LevelIndex, info.m_RewardIndex);
			return cListString.Contains(uniqueKeyForReward);
		}
		else if (info.m_Type == MapRewardType.OrangeThroneMap)
		{
			var orangeThrone = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.progress.IOrangeThroneSystem>();
			if (info.m_IsFromDefeatingSnowball)
			{
				return orangeThrone.HasCollectedSnowballDefeatedRewards;
			}
			// Tier indexes below the collected count are done; for example, 2 collected tiers
			// cover indexes 0 and 1.
			return orangeThrone.RewardTiersCollected > info.m_RewardIndex;
		}

		leash.core.logging.StaticLogEmitter.Error(leash.core.logging.LogGroups.Map, "MapRewards", "hasCollectedMapReward", "Unimplemented case for " + info.m_Type);

		return false; // Unimplemented
	}

	public static string getCollectedMapRewardKey(int levelIndex, int rewardIndex)
	{
		// For example, level 7, slot 1 gives "7-1". The same key is used to store collection and
		// to look it up.
		return ""+levelIndex+"-"+rewardIndex;
	}

	/// <summary>
	/// Returns the saga slot to show for a level: the first index whose key is not in the collected
	/// list. If that slot has no rewards, it steps back one. For example, with "7-0" and "7-1"
	/// collected and two slots configured, the loop stops at 2; slot 2 is empty, so the result is
	/// 1. If slot 0 itself has no rewards and is uncollected, the result is -1.
	/// </summary>
	public static int getFirstUncollectedRewardIndex(int nLevelIndex)
	{
		int rewardIndex = 0;
		List<string> cListString = zCurrentUser.instance.getListString("CollectedMapRewards");
		if (cListString == null)
		{
			return 0;
		}
		string uniqueKeyForReward = getCollectedMapRewardKey(nLevelIndex, rewardIndex);
		while (cListString.Contains(uniqueKeyForReward))
		{
			rewardIndex++;
			uniqueKeyForReward = getCollectedMapRewardKey(nLevelIndex, rewardIndex);
		}
		MapRewardInfo mapRewardInfo = MapRewards.instance.CalcMapRewardInfoForLevelIndex(MapRewardType.SagaMap, nLevelIndex, rewardIndex, false);
		if ((null == mapRewardInfo) || (mapRewardInfo.m_Rewards.Count <= 0))
		{
			rewardIndex--;
		}
		return rewardIndex;
	}

	private void OnCatalogDownloaded(leash.core.config.CatalogDownloadedEvent e)
	{
		CreateMapRewardTable();
	}

	private void CreateMapRewardTable()
	{
		// Create the map reward table from the config
		Data = GetComponent<leash.game.MapRewardsData>();

		// The config lists are rebuilt first, so the dictionaries below reflect the latest
		// catalog.
		Data.CreateSpecificEndChapterRewards();
		Data.CreateDefaultEndChapterRewards();

		// New dictionaries on each rebuild, so entries removed from config do not linger.
		m_LevelDict = new Dictionary<int, LevelMapReward>();
		var mapRewardIt = Data.m_LevelMapRewardList.GetEnumerator();
		while (mapRewardIt.MoveNext())
		{
			var mapReward = mapRewardIt.Current;
			m_LevelDict[mapReward.m_Level] = mapReward;
		}

		m_ChapterDict = new Dictionary<int, EndChapterReward>();
		var chapterRewardIt = Data.m_SpecificEndChapterRewardList.GetEnumerator();
		while (chapterRewardIt.MoveNext())
		{
			var chapterReward = chapterRewardIt.Current;
			m_ChapterDict[chapterReward.m_Chapter] = chapterReward;
		}
	}

	/// <summary>
	/// Parses comma-separated tokens in which a number sets the quantity of the next gift name. For
	/// example, "3,A,B" yields 3 of A and 1 of B when A and B are valid gift names. The quantity
	/// resets to 1 after each gift and after any token that is neither a gift name nor a number; a
	/// trailing number is dropped.
	/// </summary>
	private List<RewardItem> RetrieveGiftsFromConfigValue( string sValue )
	{
		List<RewardItem> oList = new List<RewardItem>();
		int nCurrentQuantity = 1;
		foreach( var sToken in sValue.Split(',') )
		{
			string sTrimmed = sToken.Trim();
			zFriendFlixUser.GiftTypes eGiftType = zFriendFlixUser.instance.getGiftType(sTrimmed);
			if ( eGiftType != zFriendFlixUser.GiftTypes.invalid )
			{
				oList.Add( new RewardItem(eGiftType, nCurrentQuantity) );
				nCurrentQuantity = 1;
			}
			else if ( !int.TryParse( sTrimmed, out nCurrentQuantity ) )
			{
				nCurrentQuantity = 1;
			}
		}
		return oList;
	}

	/// <summary>
	/// Uses the same scheme with requirement names. For example, "5,StarCount" gives a StarCount
	/// requirement with parameter 5, and a name with no number before it gets 1.
	/// </summary>
	private List<MapRewardRequirement> RetrieveRequirementsFromConfigValue( string sValue )
	{
		List<MapRewardRequirement> oList = new List<MapRewardRequirement>();
		int nCurrentParameter = 1;
		foreach(var sToken in sValue.Split(','))
		{
			MapRewardRequirement.RequirementType eRequirementType = AIUtils.ParseEnum<MapRewardRequirement.RequirementType>(sToken, MapRewardRequirement.RequirementType.invalid);
			if (eRequirementType != MapRewardRequirement.RequirementType.invalid)
			{
				oList.Add( new MapRewardRequirement(eRequirementType, nCurrentParameter) );
				nCurrentParameter = 1;
			}
			else if( !int.TryParse( sToken, out nCurrentParameter ) )
			{
				nCurrentParameter = 1;
			}
		}
		return oList;
	}

} // class MapRewards
