/*
 * Toggles the skip button's visibility to match whether skipping is allowed.
 */
using UnityEngine;

public class UIMapLocalFriendFTUE : MonoBehaviour
{
	public GameObject m_SkipButton;

	//-------------------------------------------------------------
	public void SetCanSkip( bool bCanSkip )
	{
		UIGlobal.setActiveSafe(m_SkipButton, bCanSkip);
	}
}
