/*
 * Hides this object while input is disabled or rubber band mode is on, and shows it again when
 * those end or a fetch expires. A counter nests the requests: two disables then one enable keep it
 * hidden, and only the second enable starts showing. Hiding sets the animator flag true and plays
 * m_HideAnimationClip. Showing waits 0.4 seconds, sets the flag false and plays the same clip
 * backwards, unless another hide came in during the wait.
 */
using UnityEngine;
using System.Collections;

public class HideForFetch : MonoBehaviour
{
	public AnimationClip m_HideAnimationClip;//on clip to play when we need to hide
	public Animator m_Animator;//animator to tell to go to hide or show
	public string m_AnimationKey;//the animator var to set
	private ZEventBank m_EventBank;    
	int m_nHideCount = 0;
	bool m_bShouldBeShowing = true;

	public bool IsHidden
	{
		get { return m_nHideCount > 0; }
	}

	void Start ()
	{        
	    
	}
	
	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<DisableInputEvent>( OnDisableInputEvent ),
			ZEventBank.Listener<EnableInputEvent>( OnEnableInputEvent ),
            ZEventBank.Listener<BeginRubberBandModeEvent>(OnDisableInputEvent),
            ZEventBank.Listener<EndRubberBandModeEvent>(OnEnableInputEvent),
			ZEventBank.Listener<FetchExpiredEvent>( OnEnableInputEvent )
            );
        
	}
	
	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void OnDisableInputEvent( ZGameEvent e )
	{
		m_nHideCount++;
		// If enables have outnumbered disables, as after a fetch expiry, the count can start below
		// 0, and then this increment does not hide.
		if ( m_nHideCount > 0 )
		{
			m_bShouldBeShowing = false;
			if ( m_Animator != null )
			{
				m_Animator.SetBool ( m_AnimationKey, true );
			}
			if ( m_HideAnimationClip != null )
			{
				UnityEngine.Animation pAnimationComponent = GetComponent<UnityEngine.Animation>();
				if ( pAnimationComponent != null)
				{
					pAnimationComponent.AddClip( m_HideAnimationClip, "hideforfetch_hide");

					pAnimationComponent.Play("hideforfetch_hide");
				}

				UIPopupParticleHider hideParticles = GetComponent<UIPopupParticleHider>();
				// Particles are toggled only when a hide clip is assigned.
				if(hideParticles != null){
					hideParticles.HidePopup(true);
				}
			}
		}
	}
	
	void OnEnableInputEvent( ZGameEvent e )
	{
		m_nHideCount--;
		if(m_nHideCount <= 0){
			StartCoroutine(crShow());
		}
	}

	IEnumerator crShow(){
		m_bShouldBeShowing = true;

		yield return new WaitForSeconds(0.4f); //allow input button animation to finish
		if(m_bShouldBeShowing == false){
			yield break;
		}

		if ( m_Animator != null )
		{
			m_Animator.SetBool ( m_AnimationKey, false );
		}
		if ( m_HideAnimationClip != null )
		{
			UnityEngine.Animation pAnimationComponent = GetComponent<UnityEngine.Animation>();
			if ( pAnimationComponent != null)
			{
				AnimationClip pClipToReverse = m_HideAnimationClip;
				pAnimationComponent.AddClip( pClipToReverse, "hideforfetch_show");
				// A negative speed starting from the clip's end plays the hide clip in reverse.
				pAnimationComponent[ "hideforfetch_show" ].speed = -1.0f;
				pAnimationComponent[ "hideforfetch_show" ].time = pClipToReverse.length;
				pAnimationComponent.Play("hideforfetch_show");
				
			}

			UIPopupParticleHider hideParticles = GetComponent<UIPopupParticleHider>();
			if(hideParticles != null){
				hideParticles.HidePopup(false);
			}
		}
	}
}
