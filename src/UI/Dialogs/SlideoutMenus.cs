/*
 * Slide-out menu with tabs. Start chooses a default tab from the user's age and the game state,
 * hides tabs that do not apply, and sets the leaderboard badge. SelectTab marks the chosen button.
 * UpdatePanel swaps the visible tab content and builds each tab from its prefab on first use, then
 * caches it. m_TabButtons, m_TabToggles, m_TabPrefabs and m_TabInstances are indexed by the same
 * tab index.
 */
using System.Collections.Generic;
using leash.core.facebook;
using leash.core.logging;
using leash.core.subsystems;
using leash.game;
using leash.game.ui;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Pets.Scripts.UI
{
    public class SlideoutMenus : UILeashDialog
    {
        public List<Button> m_TabButtons;
        /// <summary>
        /// UpdatePanel indexes m_TabInstances directly, so that list needs an entry, which may be
        /// null, for every tab index it is given.
        /// </summary>
        public List<GameObject> m_TabPrefabs = new List<GameObject>();

        /// <summary>
        /// A value of -1 means the tab does not exist. The button-hiding code checks bounds before
        /// using these indexes.
        /// </summary>
        public int m_LeaderboardTabIndex = -1;
        public int m_SettingTabIndex = -1;
        public int m_MetaMapTabIndex = -1;

        public Transform m_PanelTransform;

        public List<GameObject> m_TabInstances = new List<GameObject>();
        public GameObject m_LeaderboardBadge;
        private ZEventBank m_EventBank;
        /// <summary>
        /// Holds the tab whose content is showing. UpdatePanel reads it as the tab to hide.
        /// </summary>
        private int m_CurrentTab = 0;

        private List<SelectionToggle> m_TabToggles;
        public void Start()
        {

            IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();

            // show leaderboard by default for users of age
            if (zCurrentUser.instance.IsOfAge)
            {
                // Users of age open on the leaderboard. Otherwise the OrangeThroneMap state opens
                // settings, and every other state opens the meta-map tab.
                m_CurrentTab = m_LeaderboardTabIndex;
            }
            else if (gameManager.gameState == leash.game.state.eStates.OrangeThroneMap)       // no leaderboard
            {
                m_CurrentTab = m_SettingTabIndex;       // show settings by default
            }
            else
            {
                m_CurrentTab = m_MetaMapTabIndex;       // no leaderboards for younger user, no settings yet, but she can still go visit other maps!
            }

            // Entries are null for buttons that have no SelectionToggle. SelectTab skips those.
            m_TabToggles = new List<SelectionToggle>(m_TabButtons.Count);

            for (int i = 0; i < m_TabButtons.Count; ++i)
            {
                m_TabToggles.Add(m_TabButtons[i].GetComponent<SelectionToggle>());
            }

            if (m_TabInstances != null)
            {
                // All cached instances start hidden, so only the chosen tab's content is shown
                // after UpdatePanel.
                for (int i = 0; i < m_TabInstances.Count; ++i)
                {
                    if (m_TabInstances[i] != null)
                    {
                        m_TabInstances[i].SetActive(false);
                    }
                }
            }

            // hide leaderboards for users under age
            if (m_LeaderboardTabIndex >= 0 && m_LeaderboardTabIndex < m_TabButtons.Count) {
                // The leaderboard button is visible only to users of age.
                UIGlobal.setActiveSafe(m_TabButtons[m_LeaderboardTabIndex], zCurrentUser.instance.IsOfAge);
            }

            // hide map button on orange throne map; we only show this menu from the map for players about age that have unlocked the normal meta-map, which is the only other map they can go to
            if (m_MetaMapTabIndex >= 0 && m_MetaMapTabIndex < m_TabButtons.Count) {
                // The map button is hidden on the OrangeThroneMap.
                UIGlobal.setActiveSafe(m_TabButtons[m_MetaMapTabIndex], !(gameManager.gameState == leash.game.state.eStates.OrangeThroneMap));
            }

            if (m_LeaderboardBadge != null)
            {
                leash.game.progress.IPlayerProgress progress = SubsystemContainerSingleton<GameSystems>.Get<leash.game.progress.IPlayerProgress>();

                // The badge shows only when leaderboard settings exist, the furthest level
                // qualifies, Facebook is logged in, and the leaderboard has not been seen. With
                // minLevelForBadge 10, a furthest unlocked index of 9 is enough.
                if (leash.core.network.GAEHelper.AppConfig.leaderboardSettings != null &&
                    progress.GetFurthestUnlockedLevel().OverallLevelIndex + 1 >= leash.core.network.GAEHelper.AppConfig.leaderboardSettings.minLevelForBadge &&
                    SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().IsLoggedIn && 
                    !zCurrentUser.instance.getBool("HasSeenLeaderboard", false, UserDataStore.LocalAndServer)) {
                    m_LeaderboardBadge.SetActive(true);
                }
                else {
                    m_LeaderboardBadge.SetActive(false);
                }
            }

            // m_CurrentTab already equals the target here, so UpdatePanel hides and re-shows the
            // same instance or builds it. With a -1 index, SelectTab leaves every button
            // interactable and UpdatePanel does nothing.
            SelectTab(m_CurrentTab);
            UpdatePanel(m_CurrentTab);

            // Listeners registered here are removed in OnDestroy.
            m_EventBank = new ZEventBank(
                ZEventBank.Listener<UIMessageEvent>(OnLifetimeUIMessageEvent),
                ZEventBank.Listener<SagaMap.SagaMapTransitionEvent>(OnSagaMapTransitionEvent),
                ZEventBank.Listener<LeaderboardOpenedEvent>(OnLeaderboardOpened)
                );
        }

        public void OnDestroy()
        {
            if (m_EventBank != null)
            {
                m_EventBank.RemoveAll();
                m_EventBank = null;
            }
        }

        public void OnTabClicked(int index)
        {
            SelectTab(index);
            UpdatePanel(index);
            // Set after UpdatePanel, because UpdatePanel reads m_CurrentTab as the previous tab to
            // hide. Updating it first would leave the old content visible.
            m_CurrentTab = index;

            Log.Info("OnTabClicked", "Selected tab {0}", m_CurrentTab);
        }

        public override void OnCloseSurfaceClicked() {
            // Cancels only when allowed, but the base handler always runs.
            if (CanReactToCloseSurfaceClick) {
                CancelDialog();
            }

            base.OnCloseSurfaceClicked();
        }

        private void OnLifetimeUIMessageEvent(UIMessageEvent e)
        {
            // Only these two exact commands are handled, and each opens a high-priority popup.
            if (string.Compare(e.command, "help center") == 0) {
                Singleton<UIPopupManager>.Instance.CreateHighPriorityPopup(UIDialogType.HelpCenter);
            } else if (string.Compare(e.command, "info about") == 0) {
                Singleton<UIPopupManager>.Instance.CreateHighPriorityPopup(UIDialogType.InfoAbout);
            }
        }

        private void OnSagaMapTransitionEvent(SagaMap.SagaMapTransitionEvent e)
        {
            // A map transition closes the menu.
            CancelDialog();
        }

        private void OnLeaderboardOpened(LeaderboardOpenedEvent e)
        {
            UIGlobal.setActiveSafe(m_LeaderboardBadge, false);
        }

        private void SelectTab(int index)
        {
            for (int i = 0; i < m_TabButtons.Count; ++i)
            {
                // The selected tab's button is made non-interactable so it cannot be chosen again,
                // and all others stay clickable.
                m_TabButtons[i].interactable = (i != index);
                if (m_TabToggles[i] != null)
                {
                    m_TabToggles[i].SetSelected(i == index);
                }
            }
        }

        private void UpdatePanel(int toShow)
        {
            if (m_CurrentTab >= 0 && m_TabInstances[m_CurrentTab] != null)
            {
                m_TabInstances[m_CurrentTab].SetActive(false);
            }

            // A cached instance is reused. Otherwise, the first visit builds one from the prefab.
            if (toShow >= 0 && m_TabInstances[toShow] != null)
            {
                m_TabInstances[toShow].SetActive(true);
            }
            else if (toShow >= 0 && toShow < m_TabPrefabs.Count)
            {
                GameObject tabInstance = Prefabber.Build(m_TabPrefabs[toShow], m_PanelTransform);
                RectTransform rectTransform = (RectTransform)tabInstance.transform;
                // Zero offsets put the rect's edges on its anchors, so with stretched anchors it
                // fills the panel.
                rectTransform.offsetMax = new Vector2(0.0f, 0.0f);
                rectTransform.offsetMin = new Vector2(0.0f, 0.0f);
                // Cached, so later visits only toggle it active.
                m_TabInstances[toShow] = tabInstance;
            }
        }
    }
}
