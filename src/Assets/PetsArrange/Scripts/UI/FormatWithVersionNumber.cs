/*
 * On each enable, passes the app's public version as the parameter of the label's existing
 * localized string.
 */
using leash.core.localization.ui;
using UnityEngine;

public class FormatWithVersionNumber : MonoBehaviour
{
    public TMPro_LocalizedLabel m_Text;

    void OnEnable () {
        if (m_Text != null)
        {
            m_Text.LocalizedString.SetParameters(zApplication.GetPublicVersion());
        }
    }
}
