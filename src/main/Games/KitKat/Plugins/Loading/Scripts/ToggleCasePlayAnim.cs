/*
 * Plays m_Clip at m_Speed, optionally destroys the animated object once playback ends, and
 * optionally waits that long before the special case completes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ToggleCasePlayAnim : ToggleGroups.ToggleSpecialCase
{
	public Animation m_Animation;
	public float m_Speed;
	public string m_Clip;
	public bool m_Wait;
	public bool m_ThenDestroy;

	public override IEnumerator Execute()
	{
		m_Animation.Play(m_Clip);
		m_Animation[m_Clip].speed = m_Speed;
		if(m_Speed < 0)
		{
			// A negative speed plays backwards, so playback starts from the clip's end.
			m_Animation[m_Clip].time = m_Animation[m_Clip].length;
		}
		// Playback time at this speed; for example, a clip length of 2 s at speed -0.5 gives 4 s.
		float delay = Mathf.Abs(m_Animation[m_Clip].length/m_Speed);
		if(m_ThenDestroy)
		{
			ZDestroy.Destroy(m_Animation.gameObject, delay);
		}
		if(m_Wait)
		{
			yield return new WaitForSeconds(delay);
		}
	}
};
