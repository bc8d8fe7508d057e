/*
 * One row of the how-to-play list. Setup builds the optional image under m_PrefabRoot, sets the
 * title and content text, and keeps an optional popup prefab. ButtonClicked opens that popup as a
 * modal dialog when no instance is live. A "dismissFTUEPopup" UI message received while the row is
 * enabled removes the popup.
 */
using UnityEngine;
using leash.core.localization.ui;
using leash.core.subsystems;
using leash.game.ui;

public class HowToPlayEntry : MonoBehaviour {

    public TMPro_LocalizedLabel m_Title;
    public TMPro_LocalizedLabel m_Content;
    public Transform m_PrefabRoot;
    public Vector3 m_Offset;

    GameObject m_PopupPrefab;
    GameObject m_PopupInstance;

    void OnEnable()
    {
        ZEventSystem.AddListener<UIMessageEvent>(OnUIMessageEvent);
    }

    void OnDisable()
    {
        ZEventSystem.RemoveListener<UIMessageEvent>(OnUIMessageEvent);
    }



    public void Setup(HowToPlayBuilder.HowToPlayInfo info) {
        if (info.m_ImagePrefab != null && m_PrefabRoot != null) {
            Prefabber.Build(info.m_ImagePrefab, m_PrefabRoot, true);
        }

        UIGlobal.setLabelTextSafe(m_Title, info.m_TitleText);
        UIGlobal.setLabelTextSafe(m_Content, info.m_ContentText);

        // Kept for ButtonClicked. A null value means the button opens nothing.
        m_PopupPrefab = info.m_PopupPrefab;
    }

    public void ButtonClicked() {
        // Unity's == treats a destroyed object as null, so after the popup object is destroyed,
        // another click can open a new one.
        if (m_PopupInstance == null && m_PopupPrefab != null) {
            IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
            m_PopupInstance = ui.showModalDialogCanvas(m_PopupPrefab);
        }
    }


    private void OnUIMessageEvent(UIMessageEvent e)
    {
        // Commands other than the dismiss command are ignored.
        switch (e.command)
        {
            // we will use this custom command name to call UIGlobal.removeModalDialog.
            case "dismissFTUEPopup":
            {
                if (m_PopupInstance != null)
                {
                    IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
                    ui.removeModalDialog(m_PopupInstance, true);
                }
            }
                break;
        }
    }
}
