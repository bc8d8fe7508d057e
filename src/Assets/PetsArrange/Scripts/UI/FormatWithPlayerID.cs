/*
 * On Start, rebuilds the label's localized string from its own Key, with the user's ID as the
 * parameter.
 */
using leash.core.localization.ui;
using leash.game.localization;
using UnityEngine;

public class FormatWithPlayerID : MonoBehaviour
{
    public TMPro_LocalizedLabel m_Text;
    
    void Start () {
        if (m_Text != null)
        {
            m_Text.LocalizedString = PetsLocalization.CreateLocString("strings", m_Text.Key, AuthTicket.UserId);
        }
	}
}
