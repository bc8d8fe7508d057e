/*
 * Drives a treasure chest on the map. setup asks MapRewards which of five display states applies
 * and records earned chests in a list shared by all chests. Every chest hears every touch event
 * and raycasts against its own collider; a hit either queues the reward popup or, for a ready
 * Orange Throne chest, collects the reward directly. crRemoveChest collects, waits for MapRewards
 * to finish, then asks the builder for the next reward or ends the Orange Throne event.
 * DoMapRewardsFTUE locks the HUD and map nodes until m_InRoadsideFtue is cleared by a collect-hit
 * event or by CleanupFTUE.
 */
using System;
using UnityEngine;
using System.Collections;
using leash.core.subsystems;
using leash.game.state;
using Assets.Pets.Scripts;
using System.Collections.Generic;

/// <summary>
/// Its handler clears m_InRoadsideFtue, which ends the final wait in DoMapRewardsFTUE.
/// </summary>
public class MapRewardCollectHitEvent : ZGameEvent
{
}

/// <summary>
/// Every chest receives this event; only the chest whose reward level index matches rewardLevel
/// starts collecting.
/// </summary>
public class MapRewardCollectEvent : ZGameEvent
{
	public int rewardLevel;

	public MapRewardCollectEvent(int rewardLevel)
	{
		this.rewardLevel = rewardLevel;
	}
}
public class UIMapReward : MonoBehaviour
{
	/// <summary>
	/// jiggle marks an earned but uncollected chest; setupState maps each value to which objects
	/// are visible and which animation plays.
	/// </summary>
	public enum eStates
	{
		locked,
		workingtowards,
		jiggle,
		collected,
		disabled,
	}
	
	public eStates m_ChestState = eStates.workingtowards;
	public GameObject m_LockIcon;
	public GameObject m_Locked;
	public GameObject m_Unlocked;
	public GameObject AnimParent;
	public ParticleSystem m_JiggleFx;
	public Animator m_PulseAnimator;
	public Prefabber m_OpenFx;
	/// <summary>
	/// Fallback, in seconds, for the "RoadsideRewardFtueWait" config value; the wait is measured
	/// from m_RoadsideStartTime.
	/// </summary>
	public float m_DefaultFtueWait = 2.5f;
	public GameObject m_RewardsFTUEPopup;
	public Sprite m_FTUEIcon;
	public GameObject m_FtueArrow;
	public string m_RewardsFtueText = "#Roadside_Reward_Generic";

	/// <summary>
	/// Set at the start of DoMapRewardsFTUE, before the camera slide, so slide time counts toward
	/// the popup wait.
	/// </summary>
	private DateTime m_RoadsideStartTime;
	/// <summary>
	/// Objects this chest instantiated, destroyed in OnDestroy.
	/// </summary>
	private List<GameObject> m_GameObjects;
	/// <summary>
	/// True while this chest's FTUE runs; it lets taps past the global FTUE gate in
	/// OnInputStartEvent and is passed on to the treasure popup.
	/// </summary>
	private bool m_InRoadsideFtue;
	
	public leash.core.localization.ui.TMPro_LocalizedLabel m_StarsLabel = null;
	public GameObject m_StarsGroup = null;
	public GameObject[] m_Level1Objects = null;
	public GameObject[] m_Level2Objects = null;
	public float m_KillDelayTime;

	private Collider m_Collider = null;
	/// <summary>
	/// Filled in setup from the first additional requirement: isStars when it is a star count,
	/// nStars from its parameter.
	/// </summary>
	private bool isStars = false;
	private int nStars = 0;
	/// <summary>
	/// Total quantity of all rewards, added up in setup.
	/// </summary>
	private int m_Quantity = 0;
	private List<zFriendFlixUser.GiftTypes> m_pGiftTypeList;
	private ZEventBank m_EventBank;
	/// <summary>
	/// Flips on every tap, whether or not the chest is jiggling.
	/// </summary>
	private bool bDialogOpen;
	private MapRewardInfo  m_RewardInfo = null;
	private GameObject m_InstantiatedRewardFTUE = null;

	private int kPulseHash = Animator.StringToHash("Pulse");
	
	private IMapRewardBuilder m_Builder;

	/// <summary>
	/// Shared by all chests: setup adds earned chests, and only TryToDisplayMapRewardPopup empties
	/// the list.
	/// </summary>
	private static List<UIMapReward> m_AvailableRewards = new List<UIMapReward>();

	public static bool HasAvailableMapRewards
	{
		get
		{
			return m_AvailableRewards.Count > 0;
		}
	}

	/// <summary>
	/// Shows the popup for the first registered chest only, then clears the whole list. For
	/// example, with three earned chests, one popup is queued and the other two are dropped until a
	/// later setup adds them again.
	/// </summary>
	public static void TryToDisplayMapRewardPopup()
	{
		if( m_AvailableRewards.Count != 0)
			m_AvailableRewards[0].ShowTreasurePopup();

		m_AvailableRewards.Clear();
	}

	void setupState(eStates state)
	{
		// Without AnimParent nothing changes, not even m_ChestState, which keeps its previous
		// value.
		if (AnimParent == null)
			return;
		
		m_ChestState = state;
		
		switch (state)
		{
		// Only this state touches m_LockIcon; the other states leave it as it was.
		case eStates.locked:
			UIGlobal.setActiveSafe(m_StarsGroup, false);
			UIGlobal.setActiveSafe(m_LockIcon, true);
			UIGlobal.setActiveSafe(m_Locked, true);
			UIGlobal.setActiveSafe(m_Unlocked, false);
			break;
			
		case eStates.workingtowards:
			UIGlobal.setActiveSafe(m_StarsGroup, true);
			UIGlobal.setActiveSafe(m_Locked, true);
			UIGlobal.setActiveSafe(m_Unlocked, false);
			AnimParent.GetComponent<UnityEngine.Animation>().Play("map_icon_sway");
			break;
		case eStates.jiggle:
			UIGlobal.setActiveSafe(m_StarsGroup, true);
			UIGlobal.setActiveSafe(m_Locked, true);
			UIGlobal.setActiveSafe(m_Unlocked, false);
			AnimParent.GetComponent<UnityEngine.Animation>().Play("map_treasure_jiggle");
			m_JiggleFx.Play();

			// An Orange Throne chest starts the FTUE every time it enters jiggle. Any other chest
			// needs all five conditions: saga section 0, FTUE not yet seen, no SkipTutorial debug
			// flag, a level index before the first level of chapter index 1, and reward index 0.
			bool hasSeenFTUE = zCurrentUser.instance.getBool("HasSeenMapRewardsFTUE", false, UserDataStore.LocalAndServer);
			bool skipTutorial = Singleton<leash.core.config.ConfigManager>.Instance.HasFlag(leash.core.debug.DebugFlags.SkipTutorial);
			bool isBeforeFirstChapter = m_RewardInfo.m_LevelIndex < SubsystemContainerSingleton<GameSystems>.Get<leash.game.progress.IPlayerProgress>().GetLevelFromChapterIndex(1, 0).OverallLevelIndex;
			bool isFirstReward = m_RewardInfo.m_RewardIndex == 0;
			bool inSaga = SagaMap.Get != null && SagaMap.Get.CurrentSection == 0;
			if( m_RewardInfo.m_Type == MapRewardType.OrangeThroneMap ||
				(inSaga && !hasSeenFTUE && !skipTutorial && isBeforeFirstChapter && isFirstReward) )
			{
				StartCoroutine(DoMapRewardsFTUE());
			}

			break;
		case eStates.collected:
			UIGlobal.setActiveSafe(m_StarsGroup, true);
			UIGlobal.setActiveSafe(m_Locked, false);
			UIGlobal.setActiveSafe(m_Unlocked, true);
			AnimParent.GetComponent<UnityEngine.Animation>().Stop();
			break;
		case eStates.disabled:
			UIGlobal.setActiveSafe(m_StarsGroup, false);
			UIGlobal.setActiveSafe(m_Locked, false);
			UIGlobal.setActiveSafe(m_Unlocked, false);
			break;
		}
	}
	
	/// <summary>
	/// Must run before taps can work, since it sets m_Collider and m_RewardInfo. When no info or no
	/// rewards are found, it returns before choosing a state or registering, and OnInputStartEvent
	/// still rejects taps if the object has no Collider.
	/// </summary>
	public void setup(MapRewardType type, int nLevel, int rewardIndex, IMapRewardBuilder builder)
	{
		m_Builder = builder;
		m_Collider = GetComponent<Collider>();
		m_RewardInfo = MapRewards.instance.CalcMapRewardInfoForLevelIndex(type, nLevel, rewardIndex, false);

		if( m_RewardInfo == null || m_RewardInfo.m_Rewards.Count <= 0 )
			return;
		
		bool isEarned = MapRewards.instance.isMapRewardEarned(m_RewardInfo);
		bool isUnlocked = MapRewards.instance.isMapRewardUnlocked(m_RewardInfo);
		bool isCollected = MapRewards.hasCollectedMapReward(m_RewardInfo);
		bool isDisabled = MapRewards.instance.isMapRewardDisabled(m_RewardInfo);

		// Checked in priority order: disabled, then collected, then earned, then unlocked, then
		// locked. A reward that is both earned and collected shows as collected.
		if(isDisabled)
		{
			setupState(eStates.disabled);
		}
		else if (isCollected)
		{
			setupState(eStates.collected);
		}
		else if(isEarned)
		{
			// This branch is reached only when the reward is not collected, so the Orange Throne
			// waiting sound plays and the chest always enters jiggle.
			if (isCollected == false && type == MapRewardType.OrangeThroneMap)
			{
				IAudioManager audioManager = SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>();
				audioManager.PlaySFX("sfx_orange_throne_map_reward");
			}
		
			setupState(isCollected ? eStates.collected : eStates.jiggle);

			// Only earned, uncollected chests join the shared list used by
			// TryToDisplayMapRewardPopup.
			m_AvailableRewards.Add(this);
		}
		else if(isUnlocked)
		{
			setupState(eStates.workingtowards);
		}
		else
		{
			setupState(eStates.locked);
		}
		
		if(SagaMap.Get != null)
		{
			SagaMap.Get.Register(this);
		}
		
		// Only roadside rewards use their reward index as the section: index 0 shows the level-1
		// objects and index 2 shows the level-2 objects. Every other type always shows the level-1
		// objects.
		int sectionIndex = 0;
		if (type == MapRewardType.RoadsideReward)
			sectionIndex = rewardIndex;
		
		if(m_Level1Objects != null)
		{
			for(int i = 0; i < m_Level1Objects.Length; ++i)
			{
				m_Level1Objects[i].SetActive(sectionIndex == 0);
			}
		}
		
		if(m_Level2Objects != null)
		{
			for(int i = 0; i < m_Level2Objects.Length; ++i)
			{
				m_Level2Objects[i].SetActive(sectionIndex > 0);
				m_Level2Objects[i].SetActive(sectionIndex > 0);
			}
		}
		
		// Gift types keep the rewards' order, and quantities are summed; rewards of 3 and 2 give
		// m_Quantity 5.
		m_pGiftTypeList = new List<zFriendFlixUser.GiftTypes>();
		foreach (RewardItem reward in m_RewardInfo.m_Rewards)
		{
			m_pGiftTypeList.Add(reward.m_GiftType);
			m_Quantity += reward.m_Quantity;
		}

		// Only the first additional requirement is read. For an unlocked star requirement, the
		// label shows collected over needed, such as "4/10"; otherwise the stars group is hidden,
		// including for locked chests.
		if (m_RewardInfo.m_AdditionalRequirements.Count > 0)
		{
			MapRewardRequirement.RequirementType requirement = m_RewardInfo.m_AdditionalRequirements[0].m_Requirement;
			nStars = m_RewardInfo.m_AdditionalRequirements[0].m_Parameter;
			isStars = requirement == MapRewardRequirement.RequirementType.StarCount;
			if (isStars && m_StarsGroup != null && m_StarsLabel != null && m_ChestState != eStates.locked)
			{
				m_StarsLabel.text = MapRewards.instance.GetStarsCollected(nLevel) + "/" + nStars;
			}
			else if (m_StarsLabel != null)
			{
				m_StarsGroup.SetActive(false);
			}
		}
	}

	//-------------------------------------------------------------
	void Awake()
	{
		// Created here so OnDestroy always has a list to walk.
		m_GameObjects = new List<GameObject>();
		m_InRoadsideFtue = false;
	}

	//-------------------------------------------------------------
	void OnDestroy()
	{
		foreach( var obj in m_GameObjects)
		{
			ZDestroy.Destroy(obj);
		}
	}

	//-------------------------------------------------------------
	private void DoOrangeThroneMapRewardsFTUE()
	{
		var orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<leash.game.progress.IOrangeThroneSystem>();
		if (orangeThroneSystem.CurrentMapEntryType == leash.game.progress.MapEntryType.OnWin 
			&& orangeThroneSystem.LevelsCompleted == 5 
			&& !zCurrentUser.instance.getBool("HasSeenOrangeThroneSnowballWinFTUE", false, UserDataStore.LocalAndServer))
		{
			var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();

			zCurrentUser.instance.setBool("HasSeenOrangeThroneSnowballWinFTUE", true, UserDataStore.LocalAndServer);
			zCurrentUser.instance.setBool("HasSeenOrangeThroneSnowballLossFTUE", true, UserDataStore.LocalAndServer);			

			ZEventSystem.Raise(new DisplayFTUEEvent(
				leash.game.localization.PetsLocalization.Get("strings", "#OrangeThrone_FTUE_SnowballWin"), 
				true, 
				null, 
				uiGlobal.GiftResource.GetDisplaySprite(GiftDisplayRes.Context.HiddenReveal, zFriendFlixUser.GiftTypes.FtueCarrots), 
				true,
				new Vector2(0.0f, -400.0f)));
		}
	}

	//-------------------------------------------------------------
	IEnumerator DoMapRewardsFTUE()
	{
		m_RoadsideStartTime = leash.core.time.AppTime.Now;

		// Recorded up front, so the FTUE does not repeat even if this coroutine is cut short.
		zCurrentUser.instance.setBool("HasSeenMapRewardsFTUE", true, UserDataStore.LocalAndServer);

		leash.game.ui.IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();
		uiGlobal.forceInFTUE(true);
		m_InRoadsideFtue = true;
		uiGlobal.SetHudIsClickable(false);

		SagaMap sagaMapInstance = SagaMap.Get;
		if (sagaMapInstance != null)
		{
			sagaMapInstance.SlideCameraToPosition(transform.position);

			while( sagaMapInstance.GetIsCameraMoving())
			{
				yield return null;
			}

			sagaMapInstance.SetNodesClickable(false);
		}

		if (m_RewardsFTUEPopup != null)
		{
			bool isOrangeThrone = SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>().gameState == leash.game.state.eStates.OrangeThroneMap;

			m_InstantiatedRewardFTUE = UIPrefabber.Build(m_RewardsFTUEPopup, (GameObject)null);
			// Tracked so the popup is destroyed with the chest; CleanupFTUE only hides it.
			m_GameObjects.Add( m_InstantiatedRewardFTUE );

			if (m_InstantiatedRewardFTUE != null)
			{
				var dialog = m_InstantiatedRewardFTUE.GetComponent<UITutorialDialog>();
				if (dialog != null)
				{
					if (isOrangeThrone)
					{
						dialog.StartDialog(
							leash.game.localization.PetsLocalization.Get("strings", "#OrangeThrone_FTUE_FirstReward"), 
							0.0f, 
							null, 
							false,
							uiGlobal.GiftResource.GetDisplaySprite(GiftDisplayRes.Context.HiddenReveal, zFriendFlixUser.GiftTypes.OrangeThroneTierReward)
						);

						OrangeThroneMap.Instance.SetNodesClickable(false);

						var rt = dialog.transform as RectTransform;
						if (rt != null)
						{
							// Moves the dialog 400 units down, the same offset used for the
							// snowball-win tutorial.
							rt.anchoredPosition += new Vector2(0.0f, -400.0f);
						}
					}
					else
					{
						dialog.StartDialog(m_RewardsFtueText, 0.0f, null, false, m_FTUEIcon);
					}

					dialog.EnableBG(false);
				}

				UIGlobal.setActiveSafe(m_InstantiatedRewardFTUE, true);

				float waitDuration = Config.getValue("RoadsideRewardFtueWait", m_DefaultFtueWait);
				// With a start at time t and a 2.5 second wait, the loop ends at t + 2.5s; a
				// camera slide longer than that leaves no extra wait.
				while (leash.core.time.AppTime.Now < m_RoadsideStartTime.AddSeconds(waitDuration))
				{
					yield return null;
				}
			}
		}

		UIGlobal.setActiveSafe(m_FtueArrow, true);

		// Cleared by OnMapRewardCollectHitEvent or by CleanupFTUE from a jiggle Orange Throne tap,
		// in which case CleanupFTUE runs a second time below.
		while (m_InRoadsideFtue)
		{
			yield return null;
		}
		
		CleanupFTUE();
	}

	//-------------------------------------------------------------
	public void OnEnable()
	{
		m_EventBank = new ZEventBank( new ZEventBank.ListenerSet[]
		  {
			  ZEventBank.Listener<InputStartEvent>(OnInputStartEvent),
			  ZEventBank.Listener<MapRewardCollectEvent>(OnMapRewardCollectEvent),
			  ZEventBank.Listener<MapRewardCollectHitEvent>(OnMapRewardCollectHitEvent),
		  });

	}

	//-------------------------------------------------------------
	public void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	//-------------------------------------------------------------
	private void OnInputStartEvent( InputStartEvent e)
	{
		if (m_Collider == null || e == null)
			return;

		if (SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>().isInFTUE() && !m_InRoadsideFtue)
		{
			return;
		}

		if (SagaMap.Get != null && SagaMap.Get.TransitionInProgress)
		{
			return;
		}

		if(SagaMap.Get != null && !SagaMap.Get.CameraCanMove() && !m_InRoadsideFtue)
		{
			return;
		}

		if (Input.touchCount > 1)
		{
			return;
		}

        if (Singleton<leash.game.ui.UIPopupManager>.Instance.IsPopupShowing()) 
        {
            return;
        }

		// The screen point becomes a ray from the main camera, tested against this chest's
		// collider only, up to 100 units.
		var ray = Camera.main.ScreenPointToRay(new Vector3(e.start.x, e.start.y, 0f));
		var hit = new RaycastHit();
		bool isHit = m_Collider.Raycast(ray, out hit, 100.0f);
		
		if(isHit)
		{
			ClickedTreasureChest();
		}
		else
		{
			// Pulse the chest if it was not tapped
			if (m_RewardInfo.m_Type == MapRewardType.OrangeThroneMap)
			{
				if (m_ChestState == eStates.jiggle && m_PulseAnimator != null)
				{
					m_PulseAnimator.SetTrigger(kPulseHash);
				}
			}
		}
	}
	
	//-------------------------------------------------------------
	private void CleanupFTUE()
	{
		leash.game.ui.IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();
		uiGlobal.forceInFTUE( false );
		UIGlobal.setActiveSafe(m_FtueArrow, false);


		uiGlobal.SetHudIsClickable(true);
		m_InRoadsideFtue = false;
		UIGlobal.setActiveSafe(m_FtueArrow, false);
		UIGlobal.setActiveSafe(m_InstantiatedRewardFTUE, false);

		if (SagaMap.Get != null)
		{
			SagaMap.Get.SetNodesClickable(true);
		}
	}
	
	//-------------------------------------------------------------
	IEnumerator crRemoveChest()
	{
		setupState(eStates.collected);
		
		if(m_OpenFx != null && m_OpenFx.gameObject.activeInHierarchy)
		{
			GameObject go = m_OpenFx.Build(0);
			if(go != null)
			{
				UITreasureLevels treasureLevels = go.GetComponent<UITreasureLevels>();
				if(treasureLevels != null)
				{
					// The effect is told which reward index was opened.
					treasureLevels.Init(m_RewardInfo.m_RewardIndex);
				}
			}
		}
		
		MapRewards.instance.collectMapReward(m_RewardInfo);
		
		yield return new WaitForSeconds(m_KillDelayTime);
		
		while(MapRewards.instance.CollectInProgress)
		{
			yield return null;
		}
		
		// Reward index 3 normally leads to 4; a reward from defeating the snowball looks up index
		// 3 again.
		int nextRewardIndex = m_RewardInfo.m_RewardIndex + 1;
		if (m_RewardInfo.m_IsFromDefeatingSnowball)
		{
			// Since there wasn't an empty reward slot at the end of the track, we won't have incremented
			// the reward level (reward index) for this last & bonus reward
			nextRewardIndex = m_RewardInfo.m_RewardIndex;
		}

		MapRewardInfo info = MapRewards.instance.CalcMapRewardInfoForLevelIndex(m_RewardInfo.m_Type, m_RewardInfo.m_LevelIndex, nextRewardIndex, false);

		// If a next reward exists, the builder builds it; an Orange Throne map also either ends
		// the event, when it has expired with nothing left to collect, or unblocks its nodes. With
		// no next reward, the event ends only while the game is in the Orange Throne state.
		if(info != null && info.m_Rewards.Count > 0)
		{
			if( info.m_Type == MapRewardType.OrangeThroneMap )
			{
				var orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<leash.game.progress.IOrangeThroneSystem>();

				// If we're expired and have no more rewards then we're done with the Orange Throne map.
				// Switch back to the Saga map
				if( orangeThroneSystem.IsExpired() && !orangeThroneSystem.HasUncollectedRewards() )
				{
					TriggerEventEnd();
				}
				else
				{
					if (OrangeThroneMap.Instance != null)
						OrangeThroneMap.Instance.SetNodesClickable(true);
				}
			}

			if(m_Builder != null)
			{
				m_Builder.BuildMapReward(nextRewardIndex);
			}
		}
		else if( SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>().gameState == leash.game.state.eStates.OrangeThroneMap )
		{
			TriggerEventEnd();
		}

		if( m_RewardInfo.m_Type == MapRewardType.OrangeThroneMap )
		{
			// Stop the "waiting" specific sound
			IAudioManager audioManager = SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>();
			// Stops the waiting sound that setup started for earned Orange Throne chests.
			audioManager.StopSFX("sfx_orange_throne_map_reward");

			DoOrangeThroneMapRewardsFTUE();
		}
	}

	//-------------------------------------------------------------
	void TriggerEventEnd()
	{
		// Raises a state request naming the map and Orange Throne map states.
		ZEventSystem.Raise( new GameRequestStateEvent( leash.game.state.eStates.map, leash.game.state.eStates.OrangeThroneMap ) );
	}

	//-------------------------------------------------------------
	void OnMapRewardCollectEvent( MapRewardCollectEvent e )
	{
		if( e.rewardLevel == m_RewardInfo.m_LevelIndex )
		{
			StartCoroutine(crRemoveChest());
		}
	}

	//-------------------------------------------------------------
	void OnMapRewardCollectHitEvent( MapRewardCollectHitEvent e )
	{
		m_InRoadsideFtue = false;
	}

	//-------------------------------------------------------------
	private void ClickedTreasureChest()
	{
		// Collected chests ignore taps. The analytics label pads the level to three digits, so
		// level 7 in jiggle logs "Level:007,True".
		if (MapRewards.hasCollectedMapReward(m_RewardInfo))
			return;

		bool isState_Jiggle = m_ChestState == eStates.jiggle;

		leash.game.analytics.Analytics.Click("MapRewards", String.Format("Level:{0},{1}",
			m_RewardInfo.m_LevelIndex.ToString("D3"),
				isState_Jiggle.ToString()));

		bDialogOpen = !bDialogOpen;

		// For a jiggle chest, odd taps stop the effect and even taps replay the animation and
		// effect.
		if(isState_Jiggle)
		{
			if(MapRewards.hasCollectedMapReward(m_RewardInfo) == false)
			{
				if (bDialogOpen)
				{
					m_JiggleFx.Stop();
				}
				else
				{
					AnimParent.GetComponent<UnityEngine.Animation>().Play("map_treasure_jiggle");
					m_JiggleFx.Play();
				}
			}
		}
		
		// Roadside chests open the popup in any uncollected state. Orange Throne chests collect
		// directly in jiggle and otherwise show the tier-reward dialog. Other types do nothing
		// more.
		if(!MapRewards.hasCollectedMapReward(m_RewardInfo) )
		{
			if (m_RewardInfo.m_Type == MapRewardType.RoadsideReward)
			{
				ShowTreasurePopup();
			}
			else if (m_RewardInfo.m_Type == MapRewardType.OrangeThroneMap)
			{
				if( m_ChestState == eStates.jiggle )
				{
					CleanupFTUE();

					IAudioManager audioManager = SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>();
					audioManager.StopSFX("sfx_map_reward_waiting");
					audioManager.PlaySFX("sfx_map_reward_collect");

					StartCoroutine(crRemoveChest());
				}
				else
				{
					UIOrangeThronePreround.ShowOrangeThroneDialog(UIOrangeThronePreround.OrangeThronePreroundMode.CurrentTierReward);
				}
			}
		}
	}
	
    /// <summary>
    /// Queues a map reward popup and passes it this chest's state, reward info, total quantity,
    /// gift types, star requirement and FTUE flag.
    /// </summary>
    public void ShowTreasurePopup()
    {
		GameObject obj = Singleton<leash.game.ui.UIPopupManager>.Instance.CreateAndQueuePopup(leash.game.ui.UIDialogType.MapRewardPopup);
        UITreasurePopup treasurePopup = obj.GetComponent<UITreasurePopup>();
        treasurePopup.setup(new CreateTreasurePopupEvent(m_ChestState, m_RewardInfo, m_Quantity, m_pGiftTypeList, isStars, nStars, m_InRoadsideFtue));
    }
	
	/// <summary>
	/// Changes only the alpha of every Image found among the children and of the stars label,
	/// keeping their RGB.
	/// </summary>
	public void SetAlpha(float alpha)
	{
		UnityEngine.UI.Image[] imageComponents = GetComponentsInChildren<UnityEngine.UI.Image>();
		
		for(int i = 0; i < imageComponents.Length; ++i)
		{
			if(imageComponents[i] != null)
			{
				Color color = imageComponents[i].color;
				color.a = alpha;
				imageComponents[i].color = color;
			}
		}
		
		if(m_StarsLabel != null)
		{
			leash.core.localization.ui.TMPro_LocalizedLabel label = m_StarsLabel.GetComponent<leash.core.localization.ui.TMPro_LocalizedLabel>();
			if(label != null)
			{
				Color labelColor = label.color;
				labelColor.a = alpha;
				label.color = labelColor;
			}
		}
	}
}
