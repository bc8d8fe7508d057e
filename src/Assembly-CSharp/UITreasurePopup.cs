/*
 * Defines an event carrying a chest reward's state, info, quantity and gift types, and the popup
 * dialog that displays it. setup reads the event to pick localized title and description keys,
 * show locked or unlocked visuals, fill reward slots and, for an unlocked chest, create one doober
 * per gift. Commands arrive as UIMessageEvents while the popup is enabled; collecting raises
 * MapRewardCollectEvent and closes the dialog. On close, DoCloseBehavior launches the doobers if
 * the reward was collected and destroys them otherwise. It then clears the list so the next setup
 * builds fresh ones.
 */
using System.Collections;
using System.Collections.Generic;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game.localization;
using leash.game.ui;
using UnityEngine;
using UnityEngine.UI;
using Assets.Pets.Scripts;

/// <summary>
/// The popup's setup copies this gift list, so later changes to the event's list do not reach the
/// popup.
/// </summary>
public class CreateTreasurePopupEvent : ZGameEvent
{
	public UIMapReward.eStates chestState;

	public MapRewardInfo rewardInfo;

	public int quantity;

	public List<zFriendFlixUser.GiftTypes> m_pGiftTypeList;

	public bool isStars;

	public int numStars;

	public bool isFtue;

	public CreateTreasurePopupEvent(UIMapReward.eStates state, MapRewardInfo info, int quantity, List<zFriendFlixUser.GiftTypes> pGiftTypeList, bool isStars, int numStars, bool isFtue = false)
	{
		this.chestState = state;
		this.rewardInfo = info;
		this.quantity = quantity;
		this.isStars = isStars;
		this.numStars = numStars;
		this.isFtue = isFtue;
		this.m_pGiftTypeList = pGiftTypeList;
	}

	/// <summary>
	/// Expects a non-null gift list; returns true at the first Coins entry and false for an empty
	/// list.
	/// </summary>
	public bool GiftHasCoins()
	{
		foreach (zFriendFlixUser.GiftTypes giftType in this.m_pGiftTypeList)
		{
			if (giftType == zFriendFlixUser.GiftTypes.Coins)
			{
				return true;
			}
		}
		return false;
	}
}

public class UITreasurePopup : UILeashDialog
{
	private const string k_TreasurePopupOk = "treasurepopupok";

	private const string k_TreasurePopupCollect = "treasurepopupcollect";

	public GameObject m_Locked;

	public GameObject m_Unlocked;

	public GameObject[] m_LevelChests;

	public TMPro_LocalizedLabel m_TitleLabel;

	public TMPro_LocalizedLabel m_DescriptionLabel;

	public GameObject m_AnimatedDisplayRoot;

	public Transform m_CoinStart;

	public Transform m_CoinEnd;

	public Animator m_ChestAnimator;

	public Button m_AcceptButton;

	public Animator m_AcceptButtonAnimator;

	public GameObject m_FtueArrow;

	public GameObject[] m_Rewards;

        public TMPro_LocalizedLabel[] m_RewardLabels;

	public TMPro_LocalizedLabel m_StarsLabel;

	public GameObject m_StarsGroup;

	public GameObject m_RequestPermissionsRoot;

	public GameObject m_TierUnlockedObject;

	[Header("Localization Keys")]
	[SerializeField]
	private string[] m_TitleLockedKeys;

	[SerializeField]
	private string[] m_TitleUnlockedKeys;

	[SerializeField]
	private string[] m_DescriptionLockedKeys;

	[SerializeField]
	private string[] m_DescriptionUnlockedKeys;

	private MapRewardInfo m_RewardInfo;

	private List<zFriendFlixUser.GiftTypes> m_pGiftTypeList;

	private int m_Quantity;

	private bool m_IsUnlocked;

	private ZEventBank m_EventBank;

	/// <summary>
	/// While true, CancelDialog does nothing, so the tutorial popup cannot be dismissed; the
	/// collect command clears it.
	/// </summary>
	private bool m_IsFtue;

	/// <summary>
	/// Set only when collection starts; decides whether doobers are launched or destroyed on close.
	/// </summary>
	private bool m_Collected;

	/// <summary>
	/// Doobers created for an unlocked chest; a non-empty list stops setup from creating more.
	/// </summary>
	private List<UIDoober> m_Doobers = new List<UIDoober>();

	/// <summary>
	/// Hashed once and reused for the accept button's pulse flag.
	/// </summary>
	private static readonly int s_pulseHash = Animator.StringToHash("pulse");

	public void setup(CreateTreasurePopupEvent e)    {
		this.m_RewardInfo = e.rewardInfo;
		// Only the jiggle state counts as unlocked; it selects the unlocked key arrays and enables
		// the accept button.
		this.m_IsUnlocked = (e.chestState == UIMapReward.eStates.jiggle);
		string[] textKeys = (!this.m_IsUnlocked) ? this.m_TitleLockedKeys : this.m_TitleUnlockedKeys;
		int titleIndex = 0;
		int rewardIndex = this.m_RewardInfo.m_RewardIndex + 1;
		// Looks up the next reward tier; whether that tier has rewards decides which title and
		// description keys are used.
		MapRewardInfo mapRewardInfo = MapRewards.instance.CalcMapRewardInfoForLevelIndex(this.m_RewardInfo.m_Type, this.m_RewardInfo.m_LevelIndex, rewardIndex, false);
		if (mapRewardInfo != null && mapRewardInfo.m_Rewards.Count > 0)
		{
			// When a next tier exists, the key follows the current tier, clamped to the array. For
			// example, tier 3 with 2 keys uses index 1.
			titleIndex = Mathf.Clamp(this.m_RewardInfo.m_RewardIndex, 0, textKeys.Length - 1);
		}
		else
		{
			// With no next tier, the last key is used, or index 0 for a one-entry array; each key
			// array needs at least one entry for the lookup below.
			titleIndex = ((textKeys.Length - 1 <= 0) ? 0 : (textKeys.Length - 1));
		}
		UIGlobal.setLabelTextSafe(this.m_TitleLabel, textKeys[titleIndex]);
		string[] descriptionKeys = (!this.m_IsUnlocked) ? this.m_DescriptionLockedKeys : this.m_DescriptionUnlockedKeys;
		int descriptionIndex = 0;
		if (mapRewardInfo != null && mapRewardInfo.m_Rewards.Count > 0)
		{
			descriptionIndex = Mathf.Clamp(this.m_RewardInfo.m_RewardIndex, 0, descriptionKeys.Length - 1);
		}
		else if (mapRewardInfo != null && mapRewardInfo.m_Rewards.Count == 0 && this.m_RewardInfo.m_RewardIndex == 0)
		{
			// A next tier with no rewards while on the first tier keeps the first description key.
			descriptionIndex = 0;
		}
		else
		{
			descriptionIndex = ((descriptionKeys.Length - 1 <= 0) ? 0 : (descriptionKeys.Length - 1));
		}
		UIGlobal.setLabelTextSafe(this.m_DescriptionLabel, descriptionKeys[descriptionIndex]);
		UIGlobal.setActiveSafe(this.m_Locked, !this.m_IsUnlocked);
		UIGlobal.setActiveSafe(this.m_Unlocked, this.m_IsUnlocked);
		this.m_AcceptButton.interactable = this.m_IsUnlocked;
		this.m_AcceptButtonAnimator.SetBool(s_pulseHash, this.m_IsUnlocked);
		if (this.m_LevelChests != null)
		{
			for (int i = 0; i < this.m_LevelChests.Length; i++)
			{
				// Only the chest matching the current tier index is shown.
				UIGlobal.setActiveSafe(this.m_LevelChests[i], i == this.m_RewardInfo.m_RewardIndex);
			}
		}
		// The list is copied so the popup's slots do not change if the event's list is modified
		// later.
		this.m_pGiftTypeList = new List<zFriendFlixUser.GiftTypes>(e.m_pGiftTypeList);
		this.m_Quantity = e.quantity;
		if (e.isStars && this.m_StarsGroup != null && this.m_StarsLabel != null)
		{
			this.m_StarsLabel.SetParameters(new object[]
			{
				MapRewards.instance.GetStarsCollected(this.m_RewardInfo.m_LevelIndex),
				e.numStars
			});
			this.m_StarsGroup.SetActive(true);
		}
		else if (this.m_StarsGroup != null)
		{
			this.m_StarsGroup.SetActive(false);
		}
		// Slots beyond the gift count are hidden. For example, 3 slots with 2 gifts shows slots 0
		// and 1.
		for (int j = 0; j < this.m_Rewards.Length; j++)
		{
			if (j < this.m_pGiftTypeList.Count)
			{
				this.m_Rewards[j].SetActive(true);
                        }
			else
			{
				this.m_Rewards[j].SetActive(false);
			}
		}
		// The Count check keeps a repeated setup from stacking duplicate doobers.
		if (this.m_IsUnlocked && this.m_Doobers.Count == 0)
		{
			IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
			for (int k = 0; k < this.m_Rewards.Length; k++)
			{
				if (k < this.m_pGiftTypeList.Count)
				{
					// Coins use the event quantity; every other gift type uses 1.
					UIDoober doober = uiGlobal.CreateDoober(this.m_pGiftTypeList[k], (this.m_pGiftTypeList[k] != zFriendFlixUser.GiftTypes.Coins) ? 1 : this.m_Quantity);
					if (doober != null)
					{
						doober.transform.SetParent(this.m_Rewards[k].transform, false);
						this.m_Doobers.Add(doober);
                                                // The label shows the reward info's per-slot
                                                // quantity, not the doober amount, so the label and
                                                // reward arrays must cover every shown slot index.
                                                this.m_RewardLabels[k].text = this.m_RewardInfo.m_Rewards[k].m_Quantity.ToString();
                                        }
				}
			}
		}
		this.m_IsFtue = e.isFtue;
		this.SetFtueArrow(this.m_IsFtue);
		// Hide the starfinder label in cases where we don't receive the reward.
		bool isStarFinder = (mapRewardInfo != null)
		                    ? mapRewardInfo.m_Rewards.Count > 0
		                    :
			                    this.m_RewardInfo.m_RewardIndex == 0;
		// With no next-tier info, this object shows only on the first tier.
		UIGlobal.setActiveSafe(this.m_TierUnlockedObject, isStarFinder);
	}

	public override void CancelDialog()
	{
		if (this.m_IsFtue)
		{
			return;
		}
		this.PlaySFX(this.m_CancelSFX);
		this.CloseDialog();
	}

	public void OnEnable()
	{
		this.m_EventBank = new ZEventBank(new ZEventBank.ListenerSet[]
		{
			ZEventBank.Listener<UIMessageEvent>(new ZEventSystem.EventDelegate<UIMessageEvent>(this.OnUIMessageEvent))
		});
	}

	public void SetFtueArrow(bool value)
	{
		UIGlobal.setActiveSafe(this.m_FtueArrow, value);
	}

	public void OnDisable()
	{
		this.m_EventBank.RemoveAll();
	}

	private void OnUIMessageEvent(UIMessageEvent e)
	{
		string command;
		// "treasurepopupok" cancels, "treasurepopupcollect" collects, and any other command is
		// ignored.
		if ((command = e.command) != null)
		{
			if (!(command == "treasurepopupok"))
			{
				if (command == "treasurepopupcollect")
				{
					// Cleared first so the CancelDialog reached through crCollect actually closes
					// the dialog.
					this.m_IsFtue = false;
					ZEventSystem.Raise(new MapRewardCollectHitEvent());
					this.SetFtueArrow(false);
					// Collecting requires connectivity; when offline, an OK dialog is shown and
					// the popup stays open.
					if (Application.internetReachability != NetworkReachability.NotReachable)
					{
						Log.Info("OnUIMessageEvent", "Command: treasurepopupcollect.  Internet is reachable.");
						base.StartCoroutine(this.crCollect());
					}
					else
					{
						Log.Info("OnUIMessageEvent", "Command: treasurepopupcollect.  Internet is NOT reachable.");
						ZEventSystem.Raise(new DisplayOkSystemDialog(PetsLocalization.Get("strings", "#Offline_NoSpend_Title", new object[0]), PetsLocalization.Get("strings", "#Offline_NoSpend_Desc", new object[0]), string.Empty));
						e.buttonZ.m_ReclickTime = 0.4f;
					}
				}
			}
			else
			{
				this.CancelDialog();
			}
		}
	}

	private IEnumerator crCollect()
	{
		// Marked before closing so DoCloseBehavior launches the doobers instead of destroying
		// them.
		this.m_Collected = true;
		ZEventSystem.Raise(new MapRewardCollectEvent(this.m_RewardInfo.m_LevelIndex));
		SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().StopSFX("sfx_map_reward_waiting", 0f);
		SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_map_reward_collect", SFXFlags.None);
		this.CancelDialog();
		yield break;
	}

	public override bool DoCloseBehavior()
	{
		if (this.m_Collected)
		{
			for (int i = 0; i < this.m_Doobers.Count; i++)
			{
				// Reparented to the dialog's parent with world position kept, so they are detached
				// from the closing dialog before launching.
				this.m_Doobers[i].transform.SetParent(base.transform.parent, true);
				this.m_Doobers[i].Launch(DooberBehavior.Single);
			}
		}
		else
		{
			for (int j = 0; j < this.m_Doobers.Count; j++)
			{
				ZDestroy.Destroy(this.m_Doobers[j].gameObject, 0f, ZDestroy.Flags.Default);
			}
		}
		// Cleared so a reopened popup creates new doobers.
		this.m_Doobers.Clear();
		return base.DoCloseBehavior();
	}
}
