/*
 * Static entry points for Facebook flows started from the UI: inviting friends who do not use the
 * app, logging in, and sending the activate-app event. Invite and login results come back through
 * callbacks, which log analytics and show an error when the result is a failure.
 */
using leash.core.facebook;
using leash.core.subsystems;

using leash.game.ui;

namespace leash.game.facebook
{
	public static class FacebookUtil
	{
		public static void AppInviteFlow(string location)
		{
			InviteAppRequestData requestData = new InviteAppRequestData();
			IFacebookManager facebook = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
			// The title is the localized invite title, and the filter limits the selector to
			// friends who are not app users.
			facebook.SendAppRequest(
				requestData,
				InviteAppRequestData.Title,
				SendAppRequestFilter.AppNonUsers,
				(SendAppRequestResult result) =>
				{
					AnalyticsService.LogCustomEvent_FBRequest(location, result, "Invite Friend");
					
					// Analytics are logged for every result, and only a Fail status also raises
					// the connection-required event.
					if(result.Status == Status.Fail)
					{
						ZEventSystem.Raise(new ShowConnectionRequiredEvent());
					}
				});
		}

		public static void Login(LoginLocation location)
		{
			IFacebookManager facebook = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
			facebook.LogIn((LogInResult result) =>
				{
					// A failed login shows a high-priority OK popup built from localization keys.
					// Only a success is reported to analytics, so any other status does neither.
					if (result.Status == Status.Fail)
					{
						IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
						UIPopupManager popupManager = uiGlobal.VisiblePopupManager;
						UnityEngine.GameObject popup = popupManager.CreateHighPriorityPopup(UIDialogType.OKPopup);
						UISystemDialog uiSystemDialog = popup.GetComponent<UISystemDialog>();
						uiSystemDialog.Init("#GenericError_Title", "#Login_Failed");
					}

					if(result.Status == Status.Success)
					{
						AnalyticsService.LogEvent_FacebookSignIn(GetLocationString(location));
					}
				});
		}

		public static void SendActivateAppEvent()
		{
			IFacebookManager facebook = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
			// Unlike the other entry points, this one does nothing when no Facebook manager is
			// registered.
			if (facebook != null)
			{
				facebook.SendActivateAppEvent();
			}
		}

		/// <summary>
		/// Turns a login location into the label sent with sign-in analytics; Other and any
		/// unlisted value give an empty string.
		/// </summary>
		private static string GetLocationString(LoginLocation location)
		{
			switch (location)
			{
				case LoginLocation.ConnectPrompt:
					return "connect_prompt";
				case LoginLocation.StartScreen:
					return "start_screen";
				case LoginLocation.Leaderboard:
					return "leaderboard";
				case LoginLocation.MessageCenter:
					return "Message_center";
				case LoginLocation.SettingsMenu:
					return "settings_menu";
				case LoginLocation.OutOfEnergyDialog:
					return "out_of_energy_dialog";
				case LoginLocation.FBConnectionError:
					return "Fb_connection_error";
				case LoginLocation.Other:
				default:
					return string.Empty;
			}
		}
	}
}
