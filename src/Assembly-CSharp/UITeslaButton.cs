/*
 * Gates a button so that a click calls TeslaCustomerSupport.instance.IDFlow after a 0.1 s delay,
 * with this object as the URL consumer. Further clicks are ignored until the gate reopens 0.5 s
 * after the app resumes from pause or after an error getting the URL is reported. A delivered URL
 * opens in an Android web view or in the system browser, depending on m_ShouldUseInlineWebview.
 */
using com.ea.pelberix.antelope.unity;
using leash.core.behaviour;
using leash.core.logging;
using leash.core.path.movement;
using leash.game.ui;
using System.Collections;
using UnityEngine;


public class UITeslaButton : BaseBehaviour, ITeslaURLConsumer{
	private ZEventBank m_EventBank;
	public bool m_ShouldUseInlineWebview = true;
	private bool m_CanClick = true;

	public UITeslaButton() : base (LogGroups.UI, "UITeslaButton") {
	}

	private void OnEnable(){
		this.m_EventBank = new ZEventBank (new ZEventBank.ListenerSet[]{
			ZEventBank.Listener<ApplicationPauseEvent> (new ZEventSystem.EventDelegate<ApplicationPauseEvent> (this.OnApplicationPauseEvent))
		});
	}

	private void OnDisable(){
		this.m_EventBank.RemoveAll ();
	}

	private void OnApplicationPauseEvent(ApplicationPauseEvent e){
		if (!e.pause) {
			base.StartCoroutine (this.DelayedReenable ());
		}
	}

	private IEnumerator DelayedReenable(){
		yield return new WaitForSeconds (0.5f);
		this.m_CanClick = true;
		yield break;
	}

	public void OnButtonClick(){
		Log.Info ("On button click", "Can Click: {0}", this.m_CanClick.ToString ());
		if (this.m_CanClick) {
			// The gate is closed before the coroutine starts, so a rapid second tap cannot start a
			// second flow.
			this.m_CanClick = false;
			base.StartCoroutine ("URLStartCR");
		}
	}

	private IEnumerator URLStartCR(){
		yield return new WaitForSeconds (0.1f);
		TeslaCustomerSupport.instance.IDFlow (this);
		yield break;
	}

	public void OnErrorGettingURL(){
		base.StartCoroutine (this.DelayedReenable ());
	}

	public void OpenURL(string sURL){
		Log.Info ("Open URL", "URL: {0}", sURL);
		if (this.m_ShouldUseInlineWebview) {
			EtceteraAndroid.showWebView (sURL);
		} else {
			Application.OpenURL (sURL);
		}
	}
}
