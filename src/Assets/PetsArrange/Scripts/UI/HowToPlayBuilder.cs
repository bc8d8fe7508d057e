/*
 * Builds the how-to-play list on Start. For each info whose minimum level has been reached, it
 * instantiates the info's override prefab or the default entry prefab under m_Parent and fills it
 * from the info. Entries are stacked by adding up each one's m_Offset. The parent is then resized
 * by the total offset, and the scroll view returns to the top.
 */
using UnityEngine;
using System.Collections.Generic;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.progress;
using UnityEngine.UI;
using leash.game.ui;
using leash.game.localization;

public class HowToPlayBuilder : UILeashDialog
{
    /// <summary>
    /// Serialized description of one entry. m_MinLevel is compared with the one-based furthest
    /// unlocked level.
    /// </summary>
    [System.Serializable]
    public class HowToPlayInfo {
        public int m_MinLevel = 0;
        public GameObject m_ImagePrefab;
        public string m_TitleText;
        public string m_ContentText;
        public GameObject m_PopupPrefab;
        public GameObject m_EntryPrefabOverride;
    }
    
    public RectTransform m_Parent;
    public GameObject m_EntryPrefab;
    public List<HowToPlayInfo> m_Infos;
    public ScrollRect m_ScrollArea;
    
    void Start() {
        Vector3 offset = Vector3.zero;
        for (int i = 0; i < m_Infos.Count; i++) {
            var info = m_Infos[i];

            var levelMan = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
            var currLevel = levelMan.GetFurthestUnlockedLevel();
            // Example: if the furthest unlocked OverallLevelIndex is 4, that is level 5, so an
            // info with m_MinLevel 6 is skipped and one with 5 is shown.
            if (info.m_MinLevel > currLevel.OverallLevelIndex+1) continue;

            GameObject prefab = (info.m_EntryPrefabOverride != null) ? info.m_EntryPrefabOverride : m_EntryPrefab;
            HowToPlayEntry entry = Prefabber.Build(prefab, m_Parent, true).GetComponent<HowToPlayEntry>();
            StaticLogEmitter.Assert(entry != null, LogGroups.UI, "HowToPlayBuilder", "Start", "Prefab does not have network toggle button component");

            entry.Setup(info);
            // Each entry moves by the sum of the offsets of the entries built before it.
            entry.transform.localPosition += offset;
            offset += entry.m_Offset;
        }
        
        // We may have added additional objects, so we need to adjust the height to accommodate
        m_Parent.sizeDelta += new Vector2(-offset.x, -offset.y);
        
        // Have the scroll area reset to the top
        if (m_ScrollArea != null)
        {
            // A value of 1 is the top of a vertical scroll view.
            m_ScrollArea.verticalNormalizedPosition = 1.0f;
        }
    }
}
