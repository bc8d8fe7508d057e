/*
 * On Start, builds one toggle button per configured network, skipping entries whose NetworkToggle
 * says not to build. Buttons are stacked by adding up each button's m_Offset. NetworkToggle is the
 * contract a network implements: whether to build, whether it is connected, and how to toggle. The
 * buttons link to their toggles through Setup. If no network was built, every object in
 * m_DisableIfZero is deactivated.
 */
using System;
using leash.core.logging;
using UnityEngine;
using System.Collections.Generic;

public class NetworkToggleButonsBuilder : MonoBehaviour {

    /// <summary>
    /// Per-network settings: icon, tint, the toggle that does the work, and an optional button
    /// prefab replacing m_ButtonPrefab.
    /// </summary>
    [System.Serializable]
    public class NetworkButtonInfo
    {
        public Sprite m_Icon;
        public Color m_Color;
        public NetworkToggle m_ToggleOnClick;
        public GameObject m_PrefabOverride;
    }

    public abstract class NetworkToggle : MonoBehaviour
    {
        /// <summary>
        /// Assigned by NetworkToggleButton.Setup, so subclasses can refresh that button's text.
        /// </summary>
        protected NetworkToggleButton m_Button;

        public void SetButton(NetworkToggleButton button)
        {
            m_Button = button;
        }

        public abstract bool ShouldBuild();

        public abstract void Toggle();

        public abstract bool IsConnected();
    }

    public Transform m_Parent;
    public List<NetworkButtonInfo> m_Networks;
    public GameObject m_ButtonPrefab;
    public List<GameObject> m_DisableIfZero;

    // Use this for initialization
    void Start () {

        bool anyNetworks = false;

        Vector3 offset = Vector3.zero;
        for (int i = 0; i < m_Networks.Count; i++)
        {
            var info = m_Networks[i];

            // Calls ShouldBuild on each entry's toggle, so every entry needs m_ToggleOnClick
            // assigned.
            if (!info.m_ToggleOnClick.ShouldBuild()) continue;

            anyNetworks = true;

            GameObject prefab = (info.m_PrefabOverride != null)? info.m_PrefabOverride : m_ButtonPrefab;
            NetworkToggleButton toggle = Prefabber.Build(prefab, m_Parent, true).GetComponent<NetworkToggleButton>();
            StaticLogEmitter.Assert(toggle != null, LogGroups.UI, "NetworkToggleButtonsBuilder", "Start", "Prefab does not have network toggle button component");


            toggle.Setup(info);
            toggle.transform.localPosition += offset;
            // With an offset of (0,-80) per button, the buttons sit at 0, -80 and -160.
            offset += toggle.m_Offset;
        }

        if (!anyNetworks)
        {
            for (int i =0; i < m_DisableIfZero.Count; i++)
            {
                m_DisableIfZero[i].SetActive(false);
            }
        }
    }
}
