/*
 * Drives the HUD button for a time-limited event. It hides itself when the event is inactive or
 * all its rewards are collected. Otherwise it shows one of two child visuals, depending on whether
 * the saga map exists, and counts down the remaining time every frame. Initialize runs on Start
 * and again whenever the system-initialized or level-unlock events fire. When the event expires on
 * the saga map, Update reinitializes, may show the end-of-event dialog, and stops updating.
 * Selecting the button either requests the event map or the regular map, or shows a popup when
 * requirements or content are lacking.
 */
using leash.core.localization;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.core.time;
using leash.game;
using leash.game.localization;
using leash.game.progress;
using leash.game.state;
using leash.game.ui;
using System;
using UnityEngine;

public class UIHUDEventButton : MonoBehaviour
{
    public GameObject m_OrangeThrone;
    public GameObject m_BaseGame;
    public TMPro_LocalizedLabel m_EventTimeRemaining;
    public TMPro_LocalizedLabel m_SagaMapTimeRemaining;
    public Sprite m_OrangeThronePopupImage;
    public string m_OrangeThronePopupTitle = "#OrangeThrone_BlockedNotif_Title";
    public string m_OrangeThronePopupDesc = "#OrangeThrone_BlockedNotif_Desc";

    private IOrangeThroneSystem m_OrangeThroneSystem;
    /// <summary>
    /// Cleared when the button is hidden or after expiry is handled, which stops the per-frame
    /// countdown.
    /// </summary>
    private bool m_ShouldUpdate;
    private DateTime m_EventTimeEnd;
    private bool m_ContentAvailable;

    /// <summary>
    /// Built at field initialization, so OnDestroy can call RemoveAll without a null check.
    /// </summary>
    private readonly ZEventBank m_EventBank = new ZEventBank();

    private void Start()
    {
        Initialize();

        m_EventBank.Add(
            ZEventBank.Listener<OrangeThroneSystemInitializedEvent>(ReinitializeFromEvent),
            ZEventBank.Listener<UnlockLevelsEvent>(ReinitializeFromEvent));
    }

    private void OnDestroy()
    {
        m_EventBank.RemoveAll();
    }

    private void ReinitializeFromEvent(ZGameEvent e)
    {
        Initialize();
    }

    private void Initialize()
    {
        m_OrangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();

        bool shouldShowButton = true;

        if (!m_OrangeThroneSystem.IsActive() || m_OrangeThroneSystem.HasCollectedAllRewardsFromCurrentEvent)
        {
            shouldShowButton = false;
        }

        if (!shouldShowButton)
        {
            gameObject.SetActive(false);
            m_ShouldUpdate = false;
        }
        else
        {
            gameObject.SetActive(true);
            m_ShouldUpdate = true;

            // With a saga map present the event visual is shown. Otherwise the base-game visual is
            // shown, and selecting it requests the regular map.
            if (SagaMap.Get != null)
            {
                m_OrangeThrone.SetActive(true);
                m_BaseGame.SetActive(false);
            }
            else
            {
                m_OrangeThrone.SetActive(false);
                m_BaseGame.SetActive(true);
            }

            m_EventTimeRemaining.text = m_OrangeThroneSystem.GetTimeLeft().ToString();
            m_EventTimeEnd = m_OrangeThroneSystem.EventEndTime;
        }
    }

    private void Update()
    {
        if (m_ShouldUpdate)
        {
            IOrangeThroneSystem orangeThroneSys = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
            // Expiry is handled only while a saga map exists. Elsewhere the countdown simply stops
            // at zero through the clamp below.
            if (orangeThroneSys.IsExpired() && SagaMap.Get != null)
            {
                Initialize();
                if (orangeThroneSys.HasUnhandledEndedEvent())
                {
                    UIOrangeThronePreround.ShowOrangeThroneDialog(
                        UIOrangeThronePreround.OrangeThronePreroundMode.EventEnd);
                }
                m_ShouldUpdate = false;
                return;
            }

            // Remaining time compares server time against the end time cached in Initialize. A
            // negative span is clamped so the labels show zero instead of a negative duration.
            TimeSpan timeSpan = m_EventTimeEnd - AppTime.ServerNow;
            if (timeSpan < TimeSpan.Zero)
            {
                timeSpan = TimeSpan.Zero;
            }
            LocString locStr = StringUtils.DateToAbbreviatedString(timeSpan, true);
            m_EventTimeRemaining.LocalizedString = locStr;
            m_SagaMapTimeRemaining.LocalizedString = locStr;
        }
    }

    public void OnSelect()
    {
        IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
        if (ui == null || !ui.isInFTUE())
        {
            // DLC availability is queried on each selection until it returns true once, after
            // which the cached true is reused.
            if (!m_ContentAvailable)
            {
                m_ContentAvailable = m_OrangeThroneSystem.IsDLCAvailable();
            }

            SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>().
                SetHudIsClickable(true);

            // The active child records the mode Initialize chose: the event visual means entering
            // the event map, otherwise the request returns to the regular map.
            if (m_OrangeThrone.activeSelf)
            {
                if (m_OrangeThroneSystem.RequirementsMet() && m_ContentAvailable)
                {

                    ZEventSystem.Raise(
                        new GameRequestStateEvent(eStates.OrangeThroneMap,
                            eStates.map));
                }
                else
                {
                    // requirements not met or dlc not available
                    ReachLevelPopup();
                }
            }
            else
            {
                ZEventSystem.Raise(
                    new GameRequestStateEvent(eStates.map,
                        eStates.map));
            }
        }
    }

    private void ReachLevelPopup()
    {
        IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
        if (ui == null || !ui.isInFTUE())
        {
            if (Singleton<UIPopupManager>.Instance != null)
            {
                GameObject obj = Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.UpcomingPetPopup);

                if (obj != null)
                {
                    UIUpcomingPetPopup uiPopup = obj.GetComponent<UIUpcomingPetPopup>();

                    if (uiPopup != null)
                    {
                        // Only the description text and the serialized sprite are passed to the
                        // popup.
                        string description = PetsLocalization.CreateLocString("strings", m_OrangeThronePopupDesc).ProcessedString;
                        uiPopup.Init(m_OrangeThronePopupImage, description);
                    }
                }
            }
        }
    }
}
