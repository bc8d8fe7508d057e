/*
 * When clicked, opens a profile popup for the user given to Setup. The friend-profile prefab is
 * used for anyone other than the logged-in Facebook user, and the own-profile prefab for that
 * user.
 */
using UnityEngine;
using leash.core.facebook;
using leash.core.subsystems;
using leash.game.ui;

//----------------------------------------------------------
public class UIMapFriendProfileButton : MonoBehaviour
{
	private User m_User;

	//------------------------------------------------------
	public void Setup( User user )
	{
		m_User = user;
	}

	//------------------------------------------------------
	public void OnClicked()
	{
        User loggedInUser       = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().LoggedInUser;
        
        UIManager uiManager     = UIManager.Get;

        if(uiManager == null)
        {
            // Without a UIManager, no popup opens and nothing else happens.
            return;
        }

        if(m_User != loggedInUser)
        {
            uiManager.ShowPopupCanvas( uiManager.m_mapFriendProfilePrefab, false, string.Empty, true );
        }
        else
        {
            uiManager.ShowPopupCanvas(uiManager.m_mapUserProfilePrefab, false, string.Empty, true);
        }

        IUIGlobal uiGlobal          = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
        // Takes the popup just shown from the top of the popup stack; the user is passed on only
        // if that popup has a UIMapFriendProfile component.
        UIMapFriendProfile profile  = uiGlobal.topPopup().GetComponent<UIMapFriendProfile>();
        if (profile != null)
        {
            profile.SetupProfileUser(m_User);
        }
	}
}
