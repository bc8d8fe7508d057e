/*
 * Declares the Facebook subsystem: login state, access token and logged-in user, an update cycle
 * announced by the UpdateStarted and Updated events, and receiving, sending and deleting app
 * requests. It also covers friend lookups, profile pictures, app invites and an activate-app
 * event. Results come back through callback delegates or by filling caller-supplied collections
 * rather than as return values. SetAppRequestDeserializer installs the IAppRequestDeserializer
 * that turns raw request strings into IAppRequestData.
 */
using System.Collections.Generic;
using leash.core.subsystems;

namespace leash.core.facebook
{
	public interface IFacebookManager : ISubsystem
	{
		event UpdatedCallback Updated;

		event UpdateStartedCallback UpdateStarted;

		event LoggedInChangedCallback LoggedInStatusChanged;

		bool IsUpdating { get; }

		bool IsLoggedIn { get; }

		bool LoggedInAutomatically { get; }

		string AccessToken { get; }

		User LoggedInUser { get; }

		void SetAppRequestDeserializer(IAppRequestDeserializer deserializer);

		void Update(UpdatedCallback callback);

		void LogIn(LogInCallback callback);

		void LogOut();

		/// <summary>
		/// Fills the caller's collection, and T fixes the IAppRequestData type of each AppRequest
		/// entry added.
		/// </summary>
		void GetAppRequests<T>(ICollection<AppRequest<T>> requests) where T : IAppRequestData;

		void GetAppRequests<T>(ICollection<string> requests) where T : IAppRequestData;

		void DeleteAppRequest(IAppRequest request, DeleteAppRequestCallback callback);

		void SendAppRequest(IEnumerable<string> friendIds, IAppRequestData request, string dialogTitle, SendAppRequestCallback callback);

		void SendAppRequest(string friendId, IAppRequestData request, string dialogTitle, SendAppRequestCallback callback);

		void SendAppRequest(IAppRequestData request, string dialogTitle, SendAppRequestFilter filter, SendAppRequestCallback callback);

		void GetFriends(ICollection<User> friends);

		void GetFriends(ICollection<User> friends, System.Func<User, bool> filter);
		
		void GetFriends(ICollection<string> friends);

		int GetFriendCount();

		User GetFriendById(string id);

		IProfilePicture GetProfilePicture(string userId);

		IProfilePicture GetProfilePicture(User user);

		void SendAppInvite(string appLinkUrl, string appImageUrl, AppInviteCallback callback);

		void SendActivateAppEvent();
	}
}
