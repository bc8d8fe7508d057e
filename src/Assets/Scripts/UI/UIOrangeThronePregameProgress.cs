/*
 * Drives one level marker on a progress track. SetLevel writes the level number into whichever of
 * the four state labels are assigned. SetState fires the animator trigger that matches the
 * requested state. ShowSnowballIcon shows or hides every snowball icon together.
 */
using UnityEngine;
using UnityEngine.Assertions;
using leash.core.localization.ui;

public class UIOrangeThronePregameProgress : MonoBehaviour
{
	public enum ProgressState
	{
		Off,
		Current,
		Failed,
		Completed,
		PastLevel
	}

	public TMPro_LocalizedLabel m_OffText;
	public TMPro_LocalizedLabel m_CurrentText;
	public TMPro_LocalizedLabel m_FailedText;
	public TMPro_LocalizedLabel m_CompletedText;
	public GameObject[]         m_SnowballIcons;
	public Animator             m_Animator;

	private void Start()
	{
	}

	public void SetState(ProgressState state)
	{
		// Off fires no trigger, so the animator stays in whatever state it last reached. Each
		// other state maps to exactly one trigger name, and those names must exist on the assigned
		// Animator controller.
		switch (state)
		{
			case ProgressState.Off:
				break;
			case ProgressState.Failed:
				m_Animator.SetTrigger("Fail");
				break;
			case ProgressState.Current:
				m_Animator.SetTrigger("Activate");
				break;
			case ProgressState.Completed:
				m_Animator.SetTrigger("Success");
				break;
			case ProgressState.PastLevel:
				m_Animator.SetTrigger("CompletedState");
				break;
		}
	}

	public void SetLevel(int level)
	{
		if (m_OffText != null) 
		{
			m_OffText.text = level.ToString();
		} 
		if (m_CurrentText != null) 
		{
			m_CurrentText.text = level.ToString();
		} 
		if (m_FailedText) 
		{
			m_FailedText.text = level.ToString();
		} 
		if (m_CompletedText) 
		{
			m_CompletedText.text = level.ToString();
		} 
	}

	public void ShowSnowballIcon(bool show)
	{
		// Every entry gets the same flag, so the icons are always all shown or all hidden.
		for (int i = 0; i < m_SnowballIcons.Length; ++i)
		{
			m_SnowballIcons[i].SetActive(show);
		}
	}
}
