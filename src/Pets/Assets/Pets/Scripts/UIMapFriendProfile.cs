/*
 * Shows a friend's profile in a popup, with their name, Facebook picture and a freshly built
 * send-gift button, and sends that friend one life as a Facebook app request when the button
 * reports a press. SetupProfileUser must run first, because it stores the user that
 * OnSendGiftButtonPressed and its callback read. A flag blocks further sends until the request's
 * callback runs. A successful send updates achievement progress, and it also updates the gift
 * manager and the button when a non-zero quantity was sent.
 */
using UnityEngine;
using leash.core.facebook;
using leash.core.subsystems;
using leash.game.progress;
using leash.game.facebook;

//----------------------------------------------------------
public class UIMapFriendProfile
	: MonoBehaviour
	, IUISendGiftButtonOwner
{
	public leash.core.localization.ui.TMPro_LocalizedLabel m_userName;
	public GameObject m_sendGiftButtonPrefab;
	public RectTransform m_sendGiftButtonRectTransform;
	public UIFacebookIcon m_FacebookIcon;

	private User m_profileUser;
	/// <summary>
	/// Set before a request is sent and cleared only inside its callback, so presses that arrive in
	/// between are ignored.
	/// </summary>
	private bool m_GiftingInProgress;

	//------------------------------------------------------
	public void SetupProfileUser( User user )
	{
		m_profileUser = user;

		if (m_FacebookIcon != null)
		{
			m_FacebookIcon.Setup( SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().GetProfilePicture( m_profileUser ) );
		}

		if (m_userName != null)
		{
			m_userName.text = m_profileUser.FullName;
		}

		{
			// A new button is built on every call and given this object as its owner, so its
			// presses come back to OnSendGiftButtonPressed.
			GameObject button = Prefabber.Build( m_sendGiftButtonPrefab, m_sendGiftButtonRectTransform );
			UISendGiftButton sendGiftButton = button.GetComponent<UISendGiftButton>();
			if (sendGiftButton != null)
			{
				sendGiftButton.SetupGiftButton( m_profileUser, this );
			}
		}
	}

	//------------------------------------------------------
	public void CancelPressed()
	{
		// Hide this popup without delay
		ZEventSystem.Raise( new RequestShowForPopupDestroy() );

		leash.game.ui.IUIGlobal global = SubsystemContainerSingleton<GameSystems>.Get<leash.game.ui.IUIGlobal>();
		global.popPopup(true, true);
	}

	//------------------------------------------------------
	public void OnSendGiftButtonPressed( UISendGiftButton button )
	{
		if (m_GiftingInProgress)
		{
			return;
		}

		// need to lock out button until we are done sending this gift

		m_GiftingInProgress = true;

		IFacebookManager facebookManager = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
		// Each request carries exactly one life.
		GiftReceivedAppRequestData requestData = new GiftReceivedAppRequestData( zFriendFlixUser.GiftTypes.life, 1 );
		string useThisLocalizedTitle = GiftReceivedAppRequestData.MakeSingleRecipientTitle( m_profileUser );

		facebookManager.SendAppRequest(
			m_profileUser.Id,
			requestData,
			useThisLocalizedTitle,
			delegate(SendAppRequestResult result) {

				AnalyticsService.LogCustomEvent_FBRequest("Map Friend Profile", result, "Send Life");

				// Fail shows the connection-required prompt; any other non-success status changes
				// nothing, but the lock is still released below.
				if (result.Status == Status.Fail)
				{
					// Send connection required event
					ZEventSystem.Raise( new ShowConnectionRequiredEvent() );
				}
				else if (result.Status == Status.Success)
				{
					// Update achievement progress
					AchievementTracker.Instance.UpdateAchievementProgress(AchievementInfo.AchievementType.SendLives, 1);

					// update the ui
					if (result.GetQuantitySent() > 0)
					{
						// Only a positive sent quantity records the friend as sent a life and
						// turns off the button's gifting UI, while achievement progress counts on
						// any success.
						SubsystemContainerSingleton<GameSystems>.Get<IGiftManager>().SetLivesSentToFriend( m_profileUser.Id );
						button.EnableGiftingUI( false );
					}
				}

				m_GiftingInProgress = false;
			});
	}
}
