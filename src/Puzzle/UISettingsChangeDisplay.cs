/*
 * Shows a message, then destroys its own GameObject after m_ShowTime seconds of real time. Each
 * SetupDisplay call starts another timer.
 */
using UnityEngine;
using System.Collections;

using leash.core.localization.ui;

public class UISettingsChangeDisplay : MonoBehaviour
{
	public TMPro_LocalizedLabel m_TextLabel;
	public float m_ShowTime = 2;
	
	void Start()
	{
	
	}
	
	public void SetupDisplay( string sText )
	{
		UIGlobal.setLabelTextSafe( m_TextLabel, sText );
		
		StartCoroutine( crShow() );
	}
	
	IEnumerator crShow()
	{
		float fEndTime = Time.realtimeSinceStartup + m_ShowTime;
		
		// Realtime keeps the countdown running even when the game's timescale is 0.
		while( fEndTime > Time.realtimeSinceStartup )
			yield return null;		
				
		ZDestroy.Destroy(gameObject);
	}
}
