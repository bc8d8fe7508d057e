/*
 * A button that shows connect or disconnect text for one network and forwards clicks to that
 * network's toggle. Setup applies the icon and colour, links the toggle back to this button, and
 * builds both localized strings. ResetConnectText then picks one of the strings from IsConnected,
 * and it runs again on every enable and whenever the toggle calls it.
 */
using leash.core.localization.ui;
using leash.game.localization;
using UnityEngine;
using UnityEngine.UI;

public class NetworkToggleButton : MonoBehaviour {
    public TMPro_LocalizedLabel m_Label;
    public string m_ConnectString;
    public string m_DisconnectString;
    public Image m_Image;
    public Vector3 m_Offset;

    NetworkToggleButonsBuilder.NetworkToggle m_NetworkComponent;

    leash.core.localization.LocString m_LocalizedConnect;
    leash.core.localization.LocString m_LocalizedDisconnect;

    void OnEnable()
    {
        // Before Setup there is no network component, so this does nothing.
        ResetConnectText();
    }

    public void Setup(NetworkToggleButonsBuilder.NetworkButtonInfo info)
    {
        if (info.m_Icon != null)
        {
            // The icon changes only when one is given, but the colour is always applied.
            m_Image.sprite = info.m_Icon;
        }
        
        m_Image.color = info.m_Color;
        
        m_NetworkComponent = info.m_ToggleOnClick;
        m_NetworkComponent.SetButton(this);

        m_LocalizedConnect = PetsLocalization.CreateLocString("strings", m_ConnectString);
        m_LocalizedDisconnect = PetsLocalization.CreateLocString("strings", m_DisconnectString);
        
        ResetConnectText();
    }

    public void ResetConnectText()
    {
        if (m_NetworkComponent != null)
        {
            // A connected network offers the disconnect text, and a disconnected one offers the
            // connect text.
            m_Label.LocalizedString = (m_NetworkComponent.IsConnected()) ? m_LocalizedDisconnect : m_LocalizedConnect;
        }
    }

    public void ButtonClicked()
    {
        if (m_NetworkComponent != null)
        {
            m_NetworkComponent.Toggle();
        }
    }
}
