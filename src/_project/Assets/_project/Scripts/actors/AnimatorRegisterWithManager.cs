/*
 * Keeps this object's Animator registered with AnimatorManager under m_Identifier while the
 * component is enabled, and unregisters it on disable. Awake caches the Animator first, since
 * Unity calls Awake before OnEnable.
 */
using UnityEngine;

/// <summary>
/// Will Register the animator to the AnimatorManager
/// </summary>
[RequireComponent(typeof(Animator))]
public class AnimatorRegisterWithManager : MonoBehaviour {

	//==========================================================================
	// Public Members 
	//==========================================================================
	public string m_Identifier;

	private Animator m_pAnimator;

	void Awake() {
		m_pAnimator = gameObject.GetComponent<Animator>();
	}

	void OnEnable() {
		AnimatorManager.get.RegisterAnimator( m_Identifier, m_pAnimator );
	}

	void OnDisable() {
		AnimatorManager.get.UnregisterAnimator( m_Identifier, m_pAnimator );
	}
}
