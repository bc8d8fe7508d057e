/*
 * Shows a user's profile picture in the Facebook icon and handles the popup's cancel button.
 */
using UnityEngine;
using UnityEngine.UI;

using leash.core.facebook;
using leash.core.subsystems;
using leash.game.progress;
using Assets.Pets.Scripts;
using leash.game.ui;

public class UIMapUserProfile : MonoBehaviour
{
	// Stores the Facebook icon UI.
	[SerializeField]
	private UIFacebookIcon m_FacebookIcon;

	public void SetupProfileUser( User user )
	{
		// Skips silently when no icon is assigned in the inspector.
		if ( m_FacebookIcon != null )
		{
			// Updates the textures.
			m_FacebookIcon.Setup( SubsystemContainerSingleton< GameSystems >.Get< IFacebookManager >().GetProfilePicture( user ) );
		}
	}

	public void CancelPressed()
	{
		// Listeners get the destroy request before the popup is removed.
		ZEventSystem.Raise( new RequestShowForPopupDestroy() );
		IUIGlobal ui = SubsystemContainerSingleton< GameSystems >.Get< IUIGlobal >();
		ui.popPopup(true, true);
	}
}
