/*
 * Shows the current score as plain digits and reads it back by parsing the label; a missing label
 * or unparsable text yields 0.
 */
using UnityEngine;

using TMPro;

public class UIScoreObjectiveHUD : MonoBehaviour
{
	public TextMeshProUGUI m_CurrentScoreLabel;

	public void SetCurrentScore( int score )
	{
		if( m_CurrentScoreLabel != null )
		{
			m_CurrentScoreLabel.text = score.ToString();
		}
	}

	public int GetDisplayedScore()
	{
		if( m_CurrentScoreLabel != null )
		{
			int v = 0;
			if( int.TryParse( m_CurrentScoreLabel.text, out v ) )
			{
				return v;
			}
		}

		return 0;
	}
}
