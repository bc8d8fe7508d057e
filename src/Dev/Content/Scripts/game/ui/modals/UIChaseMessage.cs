/*
 * Shows one chase object's state: collected, expired, or an active countdown to its deadline.
 * Initialize sets the state, and Update ticks the countdown each frame. When the deadline passes,
 * Update switches the panel to expired itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using leash.core.localization.ui;
using leash.core.time;

public class UIChaseMessage : MonoBehaviour
{
    public GameObject m_CollectedRoot;
    public GameObject m_ExpiredRoot;
    public TMPro_LocalizedLabel m_LevelLabel;
    public TMPro_LocalizedLabel m_TimerLabel;

    public Color m_NormalColor;
    public Color m_WarningColor;

    private DateTime m_Deadline;

    public void Initialize(ChaseObjectInfo info)
    {
        m_Deadline = info.Deadline;

        // LevelIndex is zero-based, so index 0 is shown as level 1.
        m_LevelLabel.SetParameters( info.LevelIndex + 1 );

        UIGlobal.setActiveSafe(m_CollectedRoot, info.State == ChaseObjectState.Collected);
        UIGlobal.setActiveSafe(m_ExpiredRoot, info.State == ChaseObjectState.Expired);
        UIGlobal.setActiveSafe(m_TimerLabel.gameObject, info.State == ChaseObjectState.Active);

        // Called right away so the countdown text and color are correct before the next frame.
        Update();
    }

    public void Update()
    {
        // Only an active timer is updated. Once it expires it is hidden, so later frames skip this
        // work.
        if (m_TimerLabel != null && m_TimerLabel.gameObject.activeInHierarchy)
        {
            TimeSpan timeLeft = m_Deadline - AppTime.Now;
            if (timeLeft <= TimeSpan.Zero)
            {
                UIGlobal.setActiveSafe(m_TimerLabel.gameObject, false);
                UIGlobal.setActiveSafe(m_ExpiredRoot, true);
            }
            else
            {
                // Localize
                m_TimerLabel.LocalizedString = StringUtils.DateToAbbreviatedString( timeLeft, false );

                // Warning color appears when under one hour remains: 0:45:00 gives Days 0 and
                // Hours 0, so warning. 1:05:00 has Hours 1, and 1 day 0:30 has Days 1, so both
                // stay normal.
                if (timeLeft.Days < 1 && timeLeft.Hours < 1)
                {
                    m_TimerLabel.color = m_WarningColor;                   
                }
                else
                {
                    m_TimerLabel.color = m_NormalColor;
                }
            }
        }
    }

}
