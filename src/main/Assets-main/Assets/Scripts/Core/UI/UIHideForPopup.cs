using leash.core.subsystems;
using leash.game.ui;
using UnityEngine;

/// <summary>
/// Put on a part of the screen that must not show while a popup is up: it hides its GameObject when a popup
/// asks for it (RequestHideForPopupCreate) and shows it again once the last such popup is gone
/// (ShowForPopupDestroy). It registers with IUIGlobal, which hides it at once when it comes up under a popup.
/// </summary>
public class UIHideForPopup : MonoBehaviour
{
	private ZEventBank m_EventBank;
	private bool m_bHidden;

	void Awake()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<RequestHideForPopupCreate>(OnRequestHideForPopupCreate),
			ZEventBank.Listener<ShowForPopupDestroy>(OnShowForPopupDestroy));

		IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
		if (uiGlobal != null)
		{
			uiGlobal.AddHideForPopup(this);
		}
	}

	void OnDestroy()
	{
		m_EventBank.Dispose();

		IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
		if (uiGlobal != null)
		{
			uiGlobal.RemoveHideForPopup(this);
		}
	}

	public void Hide()
	{
		if (gameObject.activeSelf)
		{
			m_bHidden = true;
			gameObject.SetActive(false);
		}
	}

	private void Show()
	{
		if (m_bHidden)
		{
			m_bHidden = false;
			gameObject.SetActive(true);
		}
	}

	private void OnRequestHideForPopupCreate(RequestHideForPopupCreate e)
	{
		Hide();
	}

	private void OnShowForPopupDestroy(ShowForPopupDestroy e)
	{
		Show();
	}
}
