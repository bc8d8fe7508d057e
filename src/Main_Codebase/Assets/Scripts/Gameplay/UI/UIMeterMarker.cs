/*
 * Fills a meter image from puzzle score events between a min and max score, then turns on an
 * effect and stops listening once the max is reached.
 */
using UnityEngine;

using leash.core.app;
using leash.game.progress;
using leash.core.subsystems;

using UnityUI = UnityEngine.UI;
public class UIMeterMarker : MonoBehaviour
{
	public UnityUI.Image m_FillingImage;
	public GameObject    m_ActivateVX;

	private int m_MinScore = 0;
	private int m_MaxScore = 0;

	public virtual void SetScore( int min, int max )
	{
		m_MinScore = min;
		m_MaxScore = max;
		ZEventSystem.AddListener<PuzzleScoreEvent>(OnPuzzleScoreEvent);
	}

	void Start()
	{
		m_FillingImage.fillAmount = 0.0f;
	}
	
	void OnDisable()
	{
		ZEventSystem.RemoveListener<PuzzleScoreEvent>(OnPuzzleScoreEvent);
	}
	
	void OnPuzzleScoreEvent( PuzzleScoreEvent e )
	{
		if( e.Score >= m_MaxScore )
		{
			m_FillingImage.fillAmount = 1.0f;
			if( m_ActivateVX != null )
			{
				UIGlobal.setActiveSafe( m_ActivateVX, true );
			}
			OnDisable();
		}
		else if( e.Score > m_MinScore )
		{
			// Example: min 100, max 200, score 150 gives fill 0.5; scores at or below min leave
			// the fill unchanged.
			m_FillingImage.fillAmount = (float)(e.Score-m_MinScore)/(float)(m_MaxScore-m_MinScore);
		}
	}
}
