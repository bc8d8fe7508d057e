/*
 * On entering its state, asks AnimatorManager to fire m_Trigger on every animator listed by
 * identifier, passing m_BlockIfAnimatorIsDisabled through unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerAnimatorOnStateEnter : StateMachineBehaviour
{
	//=====================================================================
	// Public Members
	//=====================================================================

	public List<string>	m_AnimatorIdentifiers;

	public string		m_Trigger;

	//If the animator is disabled ignore this trigger.
	public bool			m_BlockIfAnimatorIsDisabled = true;

	//=====================================================================
	// ANIMATOR EVENTS
	//=====================================================================
	public override void OnStateEnter( Animator pAnimator, AnimatorStateInfo oStateInfo, int nLayerIndex )
	{
		base.OnStateEnter( pAnimator, oStateInfo, nLayerIndex );

		// The same trigger goes to each identifier in list order. Duplicates are sent twice, and
		// an empty list sends nothing.
		for( int i = 0; i < m_AnimatorIdentifiers.Count; ++i )
		{
			AnimatorManager.get.Trigger( m_AnimatorIdentifiers[i], m_Trigger, m_BlockIfAnimatorIsDisabled );
		}
	}
}
