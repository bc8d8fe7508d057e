/*
 * Age-gate dialog: the slider sets m_Age and swaps between the enabled and disabled accept
 * buttons. OnAccept acts only for a nonzero age: it saves the age locally and to the server, logs
 * it, raises COPPAAgeSetEvent and closes. Cancelling minimizes the app instead of closing.
 */
using UnityEngine;
using UnityEngine.UI;
using leash.core.localization.ui;
using leash.core.logging;
using leash.core.native;
using leash.core.subsystems;
using leash.game.ui;

public class COPPAAgeSetEvent : ZGameEvent
{}

public class UICoppaPopup : UILeashDialog
{
	public GameObject m_ButtonEnabled;
	public GameObject m_ButtonDisabled;
	public Animator m_ButtonAnimator;
	public TMPro_LocalizedLabel m_AgeLabel;
	void OnEnable()
	{
		PerformanceLog.Sample("Coppa");
		// Resets to age 0 on each enable, so accepting starts out disabled.
		OnSliderChange(0);
	}
	int m_Age;
	int pulseHash = Animator.StringToHash("pulse");
	
	public void OnSliderChange(float value)
	{
		m_Age = (int)value;
		m_ButtonEnabled.SetActive(value != 0);
		if (value > 0)
		{
			m_ButtonAnimator.SetBool(pulseHash, false);
		}
		m_ButtonDisabled.SetActive(value == 0);
		m_AgeLabel.SetParameters(new object[] { m_Age });
	}

	public void OnAccept()
	{
		if (m_Age > 0)
		{
			zCurrentUser.instance.setInt("COPPAAge", m_Age, UserDataStore.LocalAndServer);
			AnalyticsService.LogCustomEvent_Legal(m_Age);

			ZEventSystem.Raise(new COPPAAgeSetEvent());
			CloseDialog();			
		}
	}

	public override void CancelDialog()
	{
		Native.MinimizeApp();
	}

	public override void OnAnimationOutComplete()
	{
		// Push registration waits until the close animation has ended.
		ZPushNotifications.Register();
		base.OnAnimationOutComplete();
	}
}
