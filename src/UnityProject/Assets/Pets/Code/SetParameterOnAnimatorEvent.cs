/*
 * Forwards one named AnimatorEvent to a child Animator. A coroutine checks each frame until an
 * Animator appears among the children. While the component is enabled, a matching event hands the
 * signal data to AnimatorParameterPlaylist, even if no Animator has been found yet.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Sets parameters of an animator in response to events sent out by another animator.
/// </summary>
public class SetParameterOnAnimatorEvent : MonoBehaviour
{
	public string m_AnimatorEvent;
	public ParameterSignalData m_SignalData;
	
	Animator m_Animator;

	void Start()
	{
		StartCoroutine(crFindAnimator());
	}

	IEnumerator crFindAnimator()
	{
		while( m_Animator == null )
		{
			yield return 0;
			m_Animator = GetComponentInChildren<Animator>();		
		}
	}

	private void OnEnable()
	{
		ZEventSystem.AddListener<AnimatorEvent>( OnAnimatorEvent );
	}

	private void OnDisable()
	{
		ZEventSystem.RemoveListener<AnimatorEvent>(OnAnimatorEvent);
	}

	void OnAnimatorEvent( AnimatorEvent e )
	{
		if( e.animatorEvent == m_AnimatorEvent )
		{
			AnimatorParameterPlaylist.ProcessSignalData( m_Animator, m_SignalData );
		}
	}
}
