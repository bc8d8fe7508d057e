/*
 * Debug helpers for the Facebook manager. On initialize it subscribes to the manager's update and
 * login events just to log them. It also registers debug menu actions that dump friends or pending
 * app requests to the log and to an on-screen dialog, or that inject a fake gift request or
 * received gift. Injected requests take as sender the friend whose id is typed into a debug menu
 * text field, and they reach the manager only when it is the concrete FacebookManager. Shutdown
 * removes the same three event handlers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using leash.core.facebook;
using leash.core.logging;
using leash.core.subsystems;

using leash.game.ui;

namespace leash.game.facebook
{
	public class FacebookDebug : ISubsystem, IFacebookDebug
	{
		public FacebookDebug()
		{
		}

		#region ISubsystem

		/// <summary>
		/// Declares IFacebookManager as a dependency because Initialize reads it from the container
		/// and subscribes to its events.
		/// </summary>
		public System.Type[] GetDependencies()
		{
			return new System.Type[] { typeof(IFacebookManager) };
		}

		public IEnumerator Initialize(SubsystemContainer container)
		{
			m_Facebook = container.Get<IFacebookManager>();
			m_Facebook.Updated += HandleUpdated;
			m_Facebook.UpdateStarted += HandleUpdateStarted;
			m_Facebook.LoggedInStatusChanged += HandleLoggedInStatusChanged;

			DebugMenu.AddAction("Facebook/LogFriends", LogFriends);
			DebugMenu.AddAction("Facebook/LogAppRequests", LogAppRequests);

			DebugMenu.AddAction("Facebook/AddGiftRequested", AddGiftRequestedAction);
			DebugMenu.AddAction("Facebook/AddGiftReceived", AddGiftReceivedAction);

			// Creates the text field that GetFrom reads the sender id from; it starts empty.
			DebugMenu.AddString(kDebugMenuAppRequestFromId, string.Empty, null, false);

			yield return InitializeResult.Success;
		}

		public void Shutdown()
		{
			// Unsubscribes exactly the handlers added in Initialize, using the manager stored at
			// that time.
			m_Facebook.Updated -= HandleUpdated;
			m_Facebook.UpdateStarted -= HandleUpdateStarted;
			m_Facebook.LoggedInStatusChanged -= HandleLoggedInStatusChanged;
		}

		#endregion

		private void HandleUpdateStarted(IFacebookManager manager)
		{
			Log.Info("HandleUpdateStarted", "Facebook update started");
		}

		private void HandleUpdated(UpdateResult result)
		{
			Log.Info("HandleUpdated", "Facebook updated: Success: {0}", result.Success.ToString());
		}

		private void HandleLoggedInStatusChanged(bool loggedIn)
		{
			Log.Info("HandleLoggedInStatusChanged", "Facebook logged in status changed: Logged in: {0}", loggedIn.ToString());
		}

		/// <summary>
		/// Fills a fresh list from the manager, then writes a count line followed by one id and
		/// name line per friend. The same text goes to the log and to a popup.
		/// </summary>
		private void LogFriends(int val)
		{
			StringBuilder builder = new StringBuilder();

			List<User> friends = new List<User>();
			m_Facebook.GetFriends(friends);
			builder.Append("Friends: ");
			builder.Append(friends.Count);
			builder.Append("\n");

			foreach (User friend in friends)
			{
				builder.AppendFormat("[ID: {0} Name: {1}]\n", friend.Id, friend.FullName);
			}

			string friendsDump = builder.ToString();
			Log.Info("LogFriends", friendsDump);
			ShowScreenDialog(friendsDump);
		}

		private void LogAppRequests(int val)
		{
			StringBuilder builder = new StringBuilder();

			List<AppRequest<IAppRequestData>> requests = new List<AppRequest<IAppRequestData>>();
			m_Facebook.GetAppRequests(requests);
			builder.Append("App Requests: ");
			builder.Append(requests.Count);
			builder.Append("\n");

			// Each request is written through its own ToString, one per line after the count.
			foreach (IAppRequest request in requests)
			{
				builder.Append(request.ToString());
				builder.Append("\n");
			}

			string requestsDump = builder.ToString();
			Log.Info("LogAppRequests", requestsDump);
			ShowScreenDialog(requestsDump);
		}

		/// <summary>
		/// Injects a request for one life; both the gift type and the count are fixed.
		/// </summary>
		private void AddGiftRequestedAction(int val)
		{
			// just a shortcut for us to test facebook stuffs
			// assumes this is always a life type
			AddAppRequest(new GiftRequestedAppRequestData(zFriendFlixUser.GiftTypes.life, 1));
		}

		private void AddGiftReceivedAction(int val)
		{
			// just a shortcut for us to test facebook stuffs
			// assumes this is always a life type
			AddAppRequest(new GiftReceivedAppRequestData(zFriendFlixUser.GiftTypes.life, 1));
		}

		private User GetFrom()
		{
			// Whatever id is in the debug field is looked up among friends, and the result becomes
			// the injected request's sender.
			string senderId = DebugMenu.GetString(kDebugMenuAppRequestFromId, string.Empty);
			return SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>().GetFriendById(senderId);
		}

		private void AddAppRequest<T>(T data)
			where T : IAppRequestData
		{
			// Debug_AddAppRequest exists only on the concrete FacebookManager, so with any other
			// implementation the action does nothing.
			FacebookManager fbManager = m_Facebook as FacebookManager;
			if (fbManager != null)
			{
				fbManager.Debug_AddAppRequest(
					new AppRequest<T>(
						new AppRequestInfo(null, GetFrom()),
						data));
			}
		}

		private void ShowScreenDialog(string message)
		{
			// Queues a small two-button dialog but gives it a single "OK" option under the
			// message.
			GameObject screenObj = Singleton<UIPopupManager>.Instance.CreateAndQueuePopup(UIDialogType.SmallTwoButtonDialog);
			ScreenDialog screenDialog = screenObj.GetComponent<ScreenDialog>();
			ScreenDialog.ButtonOption option = new ScreenDialog.ButtonOption();
			option.m_ButtonOption = "OK";

			screenDialog.Init("Facebook Debug Message", message, new ScreenDialog.ButtonOption[] { option });
		}

		private IFacebookManager m_Facebook;

		private const string kDebugMenuAppRequestFromId = "Facebook/DebugAppRequestFromKey";

		private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Social, "FacebookDebug");
		private LogEmitter Log { get { return s_Log; } }
	}
}
