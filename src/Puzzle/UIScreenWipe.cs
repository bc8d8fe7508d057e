/*
 * A full-screen fade overlay driven by realtime, so pausing timescale does not stall it. It idles
 * in Delayed until FadeIn is called. It then lowers alpha to 0, hides the element, calls
 * m_Callback once and waits in Full. After a dismiss (automatic or by DismissScreenWipe event) and
 * the minimum duration, it raises alpha to 1. It then calls m_WipeDoneCallback, destroys itself
 * and raises WipeDoneEvent.
 */
using UnityEngine;
using UnityEngine.UI;

public class DismissScreenWipe : ZGameEvent
{
	
}

public class WipeDoneEvent : ZGameEvent
{
}

public class UIScreenWipe : MonoBehaviour
{

	public readyToLoadCallback m_Callback;
	public screenWipeDoneCallback m_WipeDoneCallback;
	public bool m_AutoDismiss = true;

	public float m_FadeTime = 0.3f;
	public Graphic m_FadeElement;
	
	public delegate void readyToLoadCallback();
	public delegate void screenWipeDoneCallback();
 
	private enum Mode
	{
		Delayed,
		FadeIn,
		Full,
		FadeOut
	}
 
	/// <summary>
	/// Defaults to Delayed, the first enum value, where Update changes nothing.
	/// </summary>
	private Mode m_Mode;
 
	private float m_Alpha;
	private float m_LastTime;
	private bool m_ReadyToDismiss;
	/// <summary>
	/// Left at 0 unless SetMinimumDuration is called, so by default the Full state leaves as soon
	/// as it is ready.
	/// </summary>
	private float m_DismissTime;
	
	public void SetMinimumDuration( float seconds )
	{
		m_DismissTime = Time.realtimeSinceStartup + seconds;
	}
	
	
	void OnEnable()
	{
		ZEventSystem.AddListener<DismissScreenWipe>(OnDismissScreenWipe);
	}
	 
	void OnDisable()
	{
		ZEventSystem.RemoveListener<DismissScreenWipe>(OnDismissScreenWipe);
	}
	
	void Awake()
	{
		leash.core.logging.PerformanceLog.Sample("UIScreenWipe.Awake");
		// Keeps the divisor in Update above zero.
		m_FadeTime = Mathf.Max(0.01f, m_FadeTime);
		this.Fade(0f);
	}
 
	void Start()
	{
		m_LastTime = Time.realtimeSinceStartup;
		m_ReadyToDismiss = false;
	}
	
	public void FadeIn()
	{
		m_Mode = Mode.FadeIn;
	}
 
	void Update()
	{
		float t = Time.realtimeSinceStartup;
		float dt = t - m_LastTime;
		m_LastTime = t;
 
		float fadeDelta = 0;
 
		switch (m_Mode)
		{
		case Mode.FadeIn:
			// Since Awake sets alpha to 0, this branch completes on the first Update after FadeIn
			// unless alpha was raised in between.
			if (m_Alpha == 0f) {		// Done fading the fade state
				m_ReadyToDismiss = m_AutoDismiss;
				m_Mode = Mode.Full;

				m_FadeElement.gameObject.SetActive( false );
				
				if( m_Callback != null )
				{
					m_Callback();
					m_Callback = null;
				}
			} else {
				fadeDelta = -dt / m_FadeTime;
			}
 
			break;
		case Mode.Full:
			// Needs both readiness and the minimum duration; for example SetMinimumDuration(2) at
			// t=10 holds Full until t=12.
			if (m_ReadyToDismiss && m_DismissTime <= Time.realtimeSinceStartup) {
				m_Mode = Mode.FadeOut;
			}
			break;
		case Mode.FadeOut:
			if (m_Alpha == 1f) {
				if( m_WipeDoneCallback != null )
				{
					m_WipeDoneCallback();
				}
				ZDestroy.Destroy(gameObject);
				ZEventSystem.Raise( new WipeDoneEvent() );
			} else {
				// Example: with m_FadeTime 0.3 and a 0.016 s frame, alpha rises by about 0.053 per
				// frame, reaching 1 in about 19 frames.
				fadeDelta = dt / m_FadeTime;
			}
 
			break;
		}
		
		// Clamping lands exactly on 0 or 1, so the equality checks above can finish the fade.
		float cAlpha = Mathf.Clamp01(m_Alpha + fadeDelta);
		if (cAlpha != m_Alpha) {
			this.Fade(cAlpha);
		}
	}
 
	//The Fade method yields a min (fade in) 0, max (fade out) 1 value that can be used in many ways
	private void Fade(float f)
	{
		m_Alpha = f;
		if( m_FadeElement != null )
		{
			m_FadeElement.canvasRenderer.SetAlpha(f);
		}
	}


	void OnDismissScreenWipe( DismissScreenWipe e )
	{
		m_ReadyToDismiss = true;

		if( m_FadeElement != null )
		{
			// Shows the element again at alpha 0 so the FadeOut ramp starts from transparent.
			m_FadeElement.gameObject.SetActive( true );
			m_FadeElement.canvasRenderer.SetAlpha( 0.0f );
		}
	}
}
