/*
 * Runs the base meter marker's score update, then also shows the max value as the goal label when
 * one is assigned.
 */
using TMPro;
using UnityEngine;

public class KatieMeter: UIMeterMarker
{
    public TextMeshProUGUI m_GoalScoreLabel;

    public override void SetScore(int min, int max)
    {
        base.SetScore(min, max);

        if(null != m_GoalScoreLabel)
        {
            m_GoalScoreLabel.text = max.ToString();
        }
    }
}
