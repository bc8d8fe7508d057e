/*
 * Runs the Orange Throne event popup in one of five modes. ShowOrangeThroneDialog queues the popup
 * and calls Setup, which stores the mode, shows one of five display roots and fills it from
 * IOrangeThroneSystem. Update counts down the event's remaining time only in NewEvent mode and
 * closes the dialog once that time goes negative. m_Closing, set when the out-animation begins,
 * stops the countdown from running again. OnGoToOrangeThroneClicked destroys every popup, then
 * either requests the map state or hands the ended event to the system, depending on the mode.
 */
using System;
using UnityEngine;
using leash.core.subsystems;
using leash.game.progress;
using Assets.Scripts.Model;
using leash.core.localization.ui;
using Puzzler;
using leash.game.localization;
using Assets.Pets.Scripts;

public class UIOrangeThronePreround : leash.game.ui.UILeashDialog
{
	/// <summary>
	/// The Pre keys are used while the snowball-defeated rewards are still uncollected and the Post
	/// keys after they are collected. The PostSnowball description takes the carrot shortfall as a
	/// format argument.
	/// </summary>
	private const string kRewardDisplayTitlePreSnowball = "#OrangeThrone_SnowballPreRound_Title";
	private const string kRewardDisplayTitlePostSnowball = "#OrangeThrone_RewardTierPreRound_Title";
	private const string kRewardDisplayDescPreSnowball = "#OrangeThrone_SnowballPreRound_Desc";
	private const string kRewardDisplayDescPostSnowball = "#OrangeThrone_RewardTierRound_Desc";

	private const string kSnowballDefeatedTitle = "#OrangeThrone_SnowballDefeat_Title";
	private const string kSnowballDefeatedDesc = "#OrangeThrone_SnowballDefeat_Desc";

	private const string kEventExpiredTitle = "#OrangeThrone_EventOver_Title";
	private const string kEventExpiredDesc = "#OrangeThrone_EventOver_Desc";

	/// <summary>
	/// Setup uses the mode to choose which display root is visible and what content is filled.
	/// Update and OnGoToOrangeThroneClicked also branch on it.
	/// </summary>
	public enum OrangeThronePreroundMode
	{
		NewEvent,
		HUDCarrotsClicked,
		PreFirstRound,
		EventEnd,
        CurrentTierReward,
	}

	public TMPro_LocalizedLabel m_TimeRemaining;

	public TMPro_LocalizedLabel m_RewardDisplayDesc;
	public TMPro_LocalizedLabel m_RewardDisplayTitle;

	public TMPro_LocalizedLabel	m_EventEndDesc;
	public TMPro_LocalizedLabel m_EventEndTitle;

	public GameObject m_TierRewardsDisplay;
	public GameObject m_SingleTierPrefab;
	public GameObject m_TierRewardsGrid;
	public GameObject m_SagaMapDisplay;
	public GameObject m_CarrotButtonDisplay;
	public GameObject m_PreRoundOne;
	public GameObject m_EventEnd;

	public GameObject[] m_RewardsForCarrotDisplay;
	public GameObject[] m_RewardsForPreroundDisplay;
	public GameObject m_EventEndSnowballDefeated;
	public GameObject m_EventEndSnowballNotDefeated;

	/// <summary>
	/// Defaults to NewEvent, so a dialog that was never set up still runs the countdown in Update.
	/// </summary>
	private OrangeThronePreroundMode m_CurMode = OrangeThronePreroundMode.NewEvent;
	/// <summary>
	/// Guards Update so that CloseDialog is not called again on every frame after the dialog has
	/// started animating out.
	/// </summary>
	private bool m_Closing = false;

	private void Start()
	{
		// Start runs after ShowOrangeThroneDialog has already called Setup, so m_CurMode holds the
		// requested mode here. The win sting plays only for an EventEnd dialog when the whole
		// previous event was completed, and it silences music while playing.
		if (m_CurMode == OrangeThronePreroundMode.EventEnd && SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>().HasCompletedEntirePreviousEvent())
		{
			SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sting_gameplay_orange_throne_win", SFXFlags.SilenceMusicWhilePlaying);
		}

	}

	public static UIOrangeThronePreround ShowOrangeThroneDialog(OrangeThronePreroundMode mode)
	{
		GameObject o =Singleton<leash.game.ui.UIPopupManager>.Instance.CreateAndQueuePopup(leash.game.ui.UIDialogType.OrangeThronePreround);
		// If the popup manager returns no object, or the object has no such component, the result
		// is null and Setup is skipped.
		UIOrangeThronePreround dialog = (o != null) ? o.GetComponent<UIOrangeThronePreround>() : null;

		if (dialog != null)
		{
			dialog.Setup(mode);
		}

		return dialog;
	}

	public void Setup(OrangeThronePreroundMode mode)
	{
		m_CurMode = mode;
		m_Closing = false;

		// Each case sets all five roots explicitly, so nothing stays visible from an earlier Setup
		// on the same instance. CurrentTierReward fills both the previews and the carrot texts,
		// while PreFirstRound fills only the previews. An unknown mode leaves every root as it
		// was.
		switch (m_CurMode)
		{
			case OrangeThronePreroundMode.CurrentTierReward:
				m_PreRoundOne.SetActive(false);
				m_CarrotButtonDisplay.SetActive(true);
				m_SagaMapDisplay.SetActive(false);
				m_EventEnd.SetActive(false);
				m_TierRewardsDisplay.SetActive(false);
				SetupPreviewRewards();
				SetupTextStringsForCarrots();
				break;
			case OrangeThronePreroundMode.NewEvent:
				m_PreRoundOne.SetActive(false);
				m_CarrotButtonDisplay.SetActive(false);
				m_SagaMapDisplay.SetActive(true);
				m_EventEnd.SetActive(false);
				m_TierRewardsDisplay.SetActive(false);
				break;
			case OrangeThronePreroundMode.PreFirstRound:
				m_PreRoundOne.SetActive(true);
				m_CarrotButtonDisplay.SetActive(false);
				m_SagaMapDisplay.SetActive(false);
				m_EventEnd.SetActive(false);
				m_TierRewardsDisplay.SetActive(false);
				SetupPreviewRewards();
				break;
			case OrangeThronePreroundMode.EventEnd:
				m_PreRoundOne.SetActive(false);
				m_CarrotButtonDisplay.SetActive(false);
				m_SagaMapDisplay.SetActive(false);
				m_EventEnd.SetActive(true);
				m_TierRewardsDisplay.SetActive(false);
				SetupTextStringsAndSpriteForEventEnd();
				break;
			case OrangeThronePreroundMode.HUDCarrotsClicked:
				m_PreRoundOne.SetActive(false);
				m_CarrotButtonDisplay.SetActive(false);
				m_SagaMapDisplay.SetActive(false);
				m_EventEnd.SetActive(false);
				m_TierRewardsDisplay.SetActive(true);
				// Instantiates one row per tier under the grid on each call.
				SetupAllTierPreviewRewards();
				break;
			default:
				break;
		}
	}

	private void Update()
	{
		if (m_CurMode == OrangeThronePreroundMode.NewEvent && !m_Closing)
		{
			IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
			var timeLeft = orangeThroneSystem.GetTimeLeft();
            // A remaining time of exactly zero still updates the label. Only a negative span
            // closes the dialog.
            if (timeLeft < TimeSpan.Zero)
            {
                CloseDialog();
            }
            else
            {
                m_TimeRemaining.LocalizedString = StringUtils.DateToAbbreviatedString(timeLeft, true);
            }
		}
	}

	public void OnGoToOrangeThroneClicked()
	{
		// All popups, including this one, are removed before the mode is acted on. Modes other
		// than NewEvent and EventEnd therefore only close the popups.
		leash.game.ui.UIPopupManager.Instance.DestroyAllPopupsWithoutAnimation();

		switch (m_CurMode)
		{
			case OrangeThronePreroundMode.NewEvent:
				ZEventSystem.Raise<leash.game.state.GameRequestStateEvent>(new leash.game.state.GameRequestStateEvent(leash.game.state.eStates.OrangeThroneMap, leash.game.state.eStates.map));
				break;
			case OrangeThronePreroundMode.EventEnd:
				{
					IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
					orangeThroneSystem.HandleEndedEvent();
				}
				break;
		}
	}

	public override void OnAnimationOutBegin()
	{
		// Called when the dialog starts animating out. From then on, Update stops checking the
		// time and cannot close the dialog a second time.
		m_Closing = true;
	}

	private void SetupTextStringsForCarrots()
	{
		IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();

		if (!orangeThroneSystem.HasCollectedSnowballDefeatedRewards)
		{
			m_RewardDisplayTitle.LocalizedString = PetsLocalization.CreateLocString(LocalizationIDS.strings, kRewardDisplayTitlePreSnowball);
			m_RewardDisplayDesc.LocalizedString = PetsLocalization.CreateLocString(LocalizationIDS.strings, kRewardDisplayDescPreSnowball);
		}
		else
		{
			// Worked example: if the highest completed tier index is 1, tier index 2 needs 300
			// carrots and 240 are accumulated, then divCount is 60.
			int indexCurrentRewardTier = orangeThroneSystem.GetIndexOfHighestCompletedRewardTier(orangeThroneSystem.AccumulatedCarrots);
			int carrotsForNextTier = orangeThroneSystem.GetCarrotsNeededForRewardTierIndex(indexCurrentRewardTier + 1);
			int divCount = carrotsForNextTier - orangeThroneSystem.AccumulatedCarrots;

			m_RewardDisplayTitle.LocalizedString = PetsLocalization.CreateLocString(LocalizationIDS.strings, kRewardDisplayTitlePostSnowball);
			m_RewardDisplayDesc.LocalizedString = PetsLocalization.CreateLocString(LocalizationIDS.strings, kRewardDisplayDescPostSnowball, divCount);
		}
	}

	private void SetupTextStringsAndSpriteForEventEnd()
	{
		IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
		// Shows exactly one of the two snowball images, paired with the matching title and
		// description.
		if (orangeThroneSystem.HasCompletedEntirePreviousEvent())
		{
			m_EventEndTitle.LocalizedString = PetsLocalization.CreateLocString(LocalizationIDS.strings, kSnowballDefeatedTitle);
			m_EventEndDesc.LocalizedString = PetsLocalization.CreateLocString(LocalizationIDS.strings, kSnowballDefeatedDesc);
			m_EventEndSnowballDefeated.SetActive(true);
			m_EventEndSnowballNotDefeated.SetActive(false);
		}
		else
		{
			m_EventEndTitle.LocalizedString = PetsLocalization.CreateLocString(LocalizationIDS.strings, kEventExpiredTitle);
			m_EventEndDesc.LocalizedString = PetsLocalization.CreateLocString(LocalizationIDS.strings, kEventExpiredDesc);
			m_EventEndSnowballDefeated.SetActive(false);
			m_EventEndSnowballNotDefeated.SetActive(true);
		}
	}

	private void SetupPreviewRewards()
	{
		IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
        leash.game.ui.IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();

		// Until the snowball-defeated rewards are collected, those rewards are previewed. After
		// that, the count of collected tiers is used as the next tier index. For example, 2
		// collected tiers selects index 2, the third tier.
		string[] rewards = null;
		if (!orangeThroneSystem.HasCollectedSnowballDefeatedRewards)
		{
			rewards = orangeThroneSystem.SnowballDefeatedRewards;
		}
		else
		{
			int nextTier = orangeThroneSystem.RewardTiersCollected;
			rewards = orangeThroneSystem.GetTierRewardsFromTierIndex(nextTier);
		}

		// With no reward list, both slot arrays keep whatever state the prefab or an earlier call
		// left them in.
		if (rewards == null)
		{
			return;
		}

		for (int i = 0; i < m_RewardsForCarrotDisplay.Length; ++i)
		{
			if (m_RewardsForCarrotDisplay[i] == null)
			{
				continue;
			}

			//The reward display is longer than the way the server strings them
			//So the last few slots in the visual should display as invisible even though the array
			//is long enough to have and entry there, but it's just zeroed out
			if (i >= rewards.Length || string.IsNullOrEmpty(rewards[i]))
			{
				m_RewardsForCarrotDisplay[i].SetActive(false);
			}
			else
			{
                UnityEngine.UI.Image icon = m_RewardsForCarrotDisplay[i].GetComponent<UnityEngine.UI.Image>();
				TMPro_LocalizedLabel amount = m_RewardsForCarrotDisplay[i].GetComponentInChildren<TMPro_LocalizedLabel>();

                // RewardItem parses the reward string into a gift type and a quantity, and the
                // icon is looked up in the HiddenReveal context. A slot that receives a reward is
                // not reactivated here, so it keeps its current active state.
                RewardItem reward = new RewardItem(rewards[i]);
                icon.sprite = ui.GiftResource.GetDisplaySprite(GiftDisplayRes.Context.HiddenReveal, reward.m_GiftType);
                amount.text = reward.m_Quantity.ToString();
			}
		}
		// The preround slots are filled exactly like the carrot slots, index for index, from the
		// same reward list.
		for (int i = 0; i < m_RewardsForPreroundDisplay.Length; ++i)
		{
			if (m_RewardsForPreroundDisplay[i] == null)
			{
				continue;
			}

			if (i >= rewards.Length || string.IsNullOrEmpty(rewards[i]))
			{
				m_RewardsForPreroundDisplay[i].SetActive(false);
			}
			else
			{
                UnityEngine.UI.Image icon = m_RewardsForPreroundDisplay[i].GetComponent<UnityEngine.UI.Image>();
				TMPro_LocalizedLabel amount = m_RewardsForPreroundDisplay[i].GetComponentInChildren<TMPro_LocalizedLabel>();

                RewardItem reward = new RewardItem(rewards[i]);
                icon.sprite = ui.GiftResource.GetDisplaySprite(GiftDisplayRes.Context.HiddenReveal, reward.m_GiftType);
                amount.text = reward.m_Quantity.ToString();
			}
		}
	}

	private void SetupAllTierPreviewRewards()
	{
		IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();

		// Rows are instantiated under the grid and never removed here. The tier count is read
		// again on each iteration.
		for (int tier = 0; tier < orangeThroneSystem.GetRewardTierCount(); ++tier)
		{
			GameObject tierGo = Prefabber.Build(m_SingleTierPrefab, m_TierRewardsGrid.transform, true);
			UITierReward script = tierGo.GetComponent<UITierReward>();
			if (script != null)
			{
				// A tier counts as collected when its index is below RewardTiersCollected. For
				// example, with 2 collected, tiers 0 and 1 are collected and tier 2 is not.
				script.Setup(tier, orangeThroneSystem.GetCarrotsNeededForRewardTierIndex(tier), 
				             orangeThroneSystem.GetTierRewardsFromTierIndex(tier), (orangeThroneSystem.RewardTiersCollected > tier));
			}
		}
	}

	private bool IsOnSagaMap { get { return SagaMap.Get != null; } }
}
