/*
 * Picks an idle variation each time the animator enters the sub-state machine whose path hash
 * matches m_StateMachinePath, and writes it to an integer animator parameter. OnEnable hashes the
 * names and sums the weights. OnStateMachineEnter filters by path and calls
 * RandomizeIdleVariation, which chooses by weight and hands the result to SetIdleVariation, which
 * records it and sets the parameter.
 */
using UnityEngine;
using System.Collections.Generic;

public class IdleStateMachineFidget : StateMachineBehaviour {

	public string m_StateMachinePath;

	public string m_VariationParameterName = "IdleVariation";

	public List<IdleVariation> m_IdleVariations = new List<IdleVariation>();

	public bool m_ForceDefaultAfterEveryNonDefaultIdle = true;

	int m_nStateMachinePathHash;

	int m_nVariationParameterNameHash;

	IdleVariations m_eLastShownIdleVariation;

	float m_fTotalWeight;

	//==========================================================================
	// COMPONENT INTERFACE
	//==========================================================================

	public void OnEnable()
	{
		m_nVariationParameterNameHash	= Animator.StringToHash( m_VariationParameterName );
		m_nStateMachinePathHash			= Animator.StringToHash( m_StateMachinePath );

		m_fTotalWeight = 0.0f;
		foreach( IdleVariation oVariation in m_IdleVariations )
		{
			m_fTotalWeight += oVariation.m_Weight;
		}
	}

	//==========================================================================
	// ANIMATOR EVENTS
	//==========================================================================

	public override void OnStateMachineEnter(Animator pAnimator, int nStateMachinePathHash)
	{
		base.OnStateMachineEnter(pAnimator, nStateMachinePathHash);

		if(m_nStateMachinePathHash != nStateMachinePathHash)
		{
			return;
		}

		RandomizeIdleVariation( pAnimator );
	}

	//==========================================================================
	// PRIVATE METHODS
	//==========================================================================
	private void RandomizeIdleVariation(Animator pAnimator)
	{
		// With the flag set, any non-default result is always followed by Default on the next
		// entry. The field starts at Default (enum value 0), so the first entry is random.
		if( m_ForceDefaultAfterEveryNonDefaultIdle == true )
		{
			if( m_eLastShownIdleVariation != IdleVariations.Default )
			{
				SetIdleVariation( pAnimator, IdleVariations.Default );
				return;
			}
		}

		// Weighted pick: with weights Default 2 and Fidget1 1 the total is 3. A draw of 2.5 leaves
		// 0.5 after Default and -0.5 after Fidget1, so Fidget1 is chosen. The small tolerance
		// absorbs float rounding at the top of the range, and if no entry is reached, Default
		// stays.
		float fPickedWeight = Random.Range( 0.0f, m_fTotalWeight );

		IdleVariations eSelectedVariation = IdleVariations.Default;
		foreach( IdleVariation oVariation in m_IdleVariations )
		{
			fPickedWeight -= oVariation.m_Weight;
			if( fPickedWeight <= 1e-05f )
			{
				eSelectedVariation = oVariation.m_Variation;
				break;
			}
		}

		SetIdleVariation( pAnimator, eSelectedVariation );
	}

	private void SetIdleVariation( Animator pAnimator, IdleVariations eVariation )
	{
		m_eLastShownIdleVariation = eVariation;
		pAnimator.SetInteger( m_nVariationParameterNameHash, ( int ) eVariation );
	}

	//==========================================================================
	// DEFINITIONS
	//==========================================================================
	public enum IdleVariations
	{
		Invalid = -1,
		Default = 0,
		Fidget1,
		Fidget2,
		Fidget3,

		Count
	}

	[System.Serializable]
	public class IdleVariation
	{
		public IdleVariations m_Variation;
		public float m_Weight;
	}
}
