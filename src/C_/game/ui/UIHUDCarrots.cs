/*
 * Shows the carrot total and progress within the current reward tier, animating the number and
 * slider toward a target as carrot increments arrive. Start shows the total minus last level's
 * earnings, and the increment events then count it up. OnIncrementDisplay raises the target and
 * records a spin start. Update lerps the shown value from that start to the target over the UI's
 * counter spin time. UpdateSlider turns any value into a tier index, label text and fill fraction.
 * Clicking opens the event dialog unless a first-time-user flow is running.
 */
using Assets.Pets.Scripts;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game.progress;
using leash.game.ui;
using UnityEngine;
using UnityEngine.UI;

public class CarrotsReceived : ZGameEvent
{
}

public class UIHUDCarrots : MonoBehaviour
{
    public GameObject m_CarrotSlider;
    public TMPro_LocalizedLabel m_Label;
    public Slider m_Fill;
    public TMPro_LocalizedLabel m_NextTier;

    private IOrangeThroneSystem m_OrangeThroneSystem;
    private ZEventBank m_EventBank;

    /// <summary>
    /// The displayed value differs from the target only while a spin is in progress, and Update
    /// uses that difference as its run condition.
    /// </summary>
    private int m_CurrentlyDisplayedValue;
    private int m_CurrentTargetValue;
    private int m_SpinStartValue;
    private float m_SpinStartTime;

    void Start()
    {
        m_OrangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
        m_EventBank = new ZEventBank(ZEventBank.Listener<IncrementDisplayEvent>(OnIncrementDisplay));
        m_CurrentTargetValue = m_OrangeThroneSystem.AccumulatedCarrots - m_OrangeThroneSystem.CarrotsEarnedLastLevel;
        m_CurrentlyDisplayedValue = m_CurrentTargetValue;
        UpdateSlider(m_CurrentTargetValue);
    }

    void Update()
    {
        if (m_CurrentlyDisplayedValue != m_CurrentTargetValue)
        {
            IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
            // t is the fraction of the spin time that has elapsed. For example, with a 2 s spin, 1
            // s in, going from 10 to 30 gives a lerp of 20.
            float t = ((Time.time - m_SpinStartTime) / ui.TotalCounterSpinTime);
            if (t >= 1f)
            {
                m_CurrentlyDisplayedValue = m_CurrentTargetValue;
            }
            else
            {
                m_CurrentlyDisplayedValue = Mathf.RoundToInt(Mathf.Lerp((float)m_SpinStartValue, (float)m_CurrentTargetValue, t));
            }

            UpdateSlider(m_CurrentlyDisplayedValue);
        }
    }

    void OnDestroy()
    {
        if(m_EventBank != null)
           m_EventBank.RemoveAll();
    }

    public void OnCarrotsClicked()
    {
        IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
        if (ui == null || !ui.isInFTUE())
        {
            SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("ui_button_confirm", SFXFlags.None);
            UIOrangeThronePreround.ShowOrangeThroneDialog(UIOrangeThronePreround.OrangeThronePreroundMode.HUDCarrotsClicked);
        }
    }

    public void OnIncrementDisplay(IncrementDisplayEvent e)
    {
        if (e.m_Type == zFriendFlixUser.GiftTypes.Carrots)
        {
            // Skips when the shown value already equals the system's accumulated total, so
            // increments that arrive after the count has caught up are ignored.
            if (m_CurrentlyDisplayedValue == m_OrangeThroneSystem.AccumulatedCarrots)
            {
                return;
            }

            // This is captured before the target changes. If a spin is already running, its start
            // time and value are kept, so the running spin aims at the new target instead of
            // restarting its timer.
            bool alreadyAnimating = m_CurrentlyDisplayedValue != m_CurrentTargetValue;
            m_CurrentTargetValue += e.m_AmountToAdd;
            // A difference of at most one is applied at once without animation, for example
            // showing 10 with a target of 11.
            if (Mathf.Abs(m_CurrentlyDisplayedValue - m_CurrentTargetValue) <= 1)
            {
                m_CurrentlyDisplayedValue = m_CurrentTargetValue;
                UpdateSlider(m_CurrentlyDisplayedValue);
            }
            else if (!alreadyAnimating)
            {
                m_SpinStartTime = Time.time;
                m_SpinStartValue = m_CurrentlyDisplayedValue;
            }
        }
    }

    void UpdateSlider(int curCarrots)
    {
        m_CurrentlyDisplayedValue = curCarrots;
        int tier = m_OrangeThroneSystem.GetIndexOfHighestCompletedRewardTier(curCarrots);
        int curTierStart = m_OrangeThroneSystem.GetCarrotsNeededForRewardTierIndex(tier);
        // Tier size is the gap between this tier's threshold and the next. For example, thresholds
        // of 50 and 120 with 80 carrots fill 30/70 of the bar.
        int tierSize = m_OrangeThroneSystem.GetCarrotsNeededForRewardTierIndex(tier + 1) - curTierStart;
        int carrotsCollectedInTier = curCarrots - curTierStart;
        if (tier == (m_OrangeThroneSystem.GetRewardTierCount() - 1))
        {
            // we're on the last tier, fill the bar so we are always at 100%
            tierSize = carrotsCollectedInTier = m_OrangeThroneSystem.GetCarrotsNeededForRewardTierIndex(tier) - m_OrangeThroneSystem.GetCarrotsNeededForRewardTierIndex(tier - 1);
        }

        m_Label.text = m_CurrentlyDisplayedValue.ToString();
        // tier is the zero-based index of the highest completed tier, so tier + 2 is the one-based
        // number of the next tier.
        m_NextTier.text = (tier + 2).ToString();
        if (tierSize != 0)
        {
            m_Fill.normalizedValue = ((float)carrotsCollectedInTier) / ((float)tierSize);
        }
        else
        {
            m_Fill.normalizedValue = 0f;
        }
    }
}
