/*
 * Sets a chase object's icon by index and shows the remaining time as a short localized string.
 */
using leash.core.localization.ui;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIChaseObject : MonoBehaviour
{
    public Image m_Icon;
    public TMPro_LocalizedLabel m_TimeLabel;
    public Sprite[] m_Sprites;

    public void Initialize(int whichObject, TimeSpan timeLeft)
    {
        // An index outside m_Sprites leaves the icon's current sprite in place.
        if (m_Sprites != null && whichObject >= 0 && whichObject < m_Sprites.Length)
        {
            m_Icon.sprite = m_Sprites[whichObject];
        }

        if (m_TimeLabel != null)
        {
            // Localize
            m_TimeLabel.LocalizedString = StringUtils.DateToUltraShortString(timeLeft);
        }
    }

}
