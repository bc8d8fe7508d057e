// Stand-in for the Facebook SDK for Unity's Facebook.Unity.FB (init, log-in, Graph API, app requests, app invites, app events).
// Plain and offline: not logged in until the game calls a LogIn method; the Graph API answers from a small in-memory graph;
// what the game sends is recorded for the host and tests (the StandIn* members, which are not the SDK's).
// Callbacks run on the next frame of the Unity stand-in's loop, as the SDK's answers come back from the native side.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		// Host/test API: the user that a log-in logs in as, and the token it gets.
		public const string StandInUserId = "100000000000001";
		public const string StandInUserFirstName = "Test";
		public const string StandInUserLastName = "Player";
		public const string StandInTokenString = "STAND-IN-ACCESS-TOKEN";

		/// <summary>An app request as the game sent it through FB.AppRequest (an entry of StandInSentRequests).</summary>
		public class StandInAppRequest
		{
			public string Id;                   // the request id answered to the game; null when cancelled
			public string Message;
			public List<string> To;             // the recipients: the ones the game named, else StandInPickRecipients
			public List<object> Filters;
			public List<string> ExcludeIds;
			public int? MaxRecipients;
			public string Data;
			public string Title;
			public bool Cancelled;              // the friend picker was closed without picking anyone
			public bool Deleted;                // the game deleted it through the Graph API (DELETE {id})
			public string FromId;               // who sent it: null for the player (sent by the game), else a friend (StandInReceiveRequest)
		}

		/// <summary>A friend of the logged-in player (an entry of StandInFriends).</summary>
		public class StandInFriend
		{
			public string Id;
			public string FirstName;
			public string LastName;
		}

		/// <summary>An app invite as the game sent it through FB.Mobile.AppInvite (an entry of StandInAppInvites).</summary>
		public class StandInAppInvite
		{
			public Uri AppLinkUrl;
			public Uri PreviewImageUrl;
		}

		// Host/test API: every app request the game sent, in order (deleted and cancelled ones included, flagged).
		// The ones sent and not deleted are also what the Graph API answers for /me/apprequests.
		public static readonly List<StandInAppRequest> StandInSentRequests = new List<StandInAppRequest>();

		// Host/test API: the app requests that friends sent to the player (StandInReceiveRequest), in order; the ones
		// not deleted are answered for /me/apprequests, before the ones the game sent.
		public static readonly List<StandInAppRequest> StandInReceivedRequests = new List<StandInAppRequest>();

		// Host/test API: the logged-in player's friends, answered for /me/friends. Empty by default: the player has no friends.
		public static readonly List<StandInFriend> StandInFriends = new List<StandInFriend>();

		// Host/test API: every app invite the game sent, in order.
		public static readonly List<StandInAppInvite> StandInAppInvites = new List<StandInAppInvite>();

		// Host/test API: the friend ids that the player picks when the game opens the request dialog without naming
		// recipients. Empty (the default): the player has no friends to pick and closes the dialog, so the request is cancelled.
		public static readonly List<string> StandInPickRecipients = new List<string>();

		// Host/test API: how many times the game sent the ActivateApp app event.
		public static int StandInActivateAppCount { get; private set; }

		// Host/test API: forgets everything (log-in, requests, invites, pending callbacks); the SDK is not initialized again until FB.Init.
		public static void StandInReset()
		{
			ResetStaticVariables();
			AccessToken.CurrentAccessToken = null;
			StandInSentRequests.Clear();
			StandInReceivedRequests.Clear();
			StandInFriends.Clear();
			StandInAppInvites.Clear();
			StandInPickRecipients.Clear();
			StandInActivateAppCount = 0;
			s_NextRequestId = 1;
		}

		private static int s_NextRequestId = 1;

		// Host/test API: a friend sends the player an app request (data as the game encodes it); returns it, with its id.
		public static StandInAppRequest StandInReceiveRequest(string fromId, string message, string data)
		{
			StandInAppRequest request = new StandInAppRequest();
			request.Id = NextRequestId();
			request.FromId = fromId;
			request.Message = message;
			request.Data = data;
			request.To = new List<string> { StandInUserId };
			StandInReceivedRequests.Add(request);
			return request;
		}

		private static string NextRequestId()
		{
			return (s_NextRequestId++).ToString(System.Globalization.CultureInfo.InvariantCulture) + "0000000000";
		}

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
			{
				FacebookStandInRunner.Post(() => onInitComplete());
			}
		}

		// Resets the SDK's static state (initialization, pending callbacks); a logged-in user stays logged in, as the token stays on the device.
		public static void ResetStaticVariables()
		{
			IsInitialized = false;
			FacebookStandInRunner.Clear();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			StandInResult result;
			if (!IsInitialized)
			{
				result = StandInResult.Failure("FB.Init() has not been called");
			}
			else
			{
				AccessToken.CurrentAccessToken = new AccessToken(StandInTokenString, StandInUserId, DateTime.UtcNow.AddDays(60), permissions);
				Dictionary<string, object> answer = new Dictionary<string, object>();
				answer["user_id"] = StandInUserId;
				answer["access_token"] = StandInTokenString;
				answer["granted_permissions"] = new List<object>(AccessToken.CurrentAccessToken.Permissions);
				result = StandInResult.Success(answer);
				result.AccessToken = AccessToken.CurrentAccessToken;
			}
			Answer(callback, result);
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void ActivateApp()
		{
			StandInActivateAppCount++;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			StandInResult result;
			if (!IsInitialized)
			{
				result = StandInResult.Failure("FB.Init() has not been called");
			}
			else if (!IsLoggedIn)
			{
				result = StandInResult.Failure("An active access token must be used to query information about the current user.");
			}
			else
			{
				result = AnswerGraph(query, method, formData);
			}
			Answer(callback, result);
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			StandInAppRequest request = new StandInAppRequest();
			request.Message = message;
			request.To = new List<string>(to ?? StandInPickRecipients);
			request.Filters = filters != null ? new List<object>(filters) : null;
			request.ExcludeIds = excludeIds != null ? new List<string>(excludeIds) : null;
			request.MaxRecipients = maxRecipients;
			request.Data = data;
			request.Title = title;
			StandInSentRequests.Add(request);

			StandInResult result;
			if (!IsInitialized)
			{
				request.Cancelled = true;
				result = StandInResult.Failure("FB.Init() has not been called");
			}
			else if (request.To.Count == 0)
			{
				request.Cancelled = true;
				result = StandInResult.Cancel();
			}
			else
			{
				request.Id = NextRequestId();
				Dictionary<string, object> answer = new Dictionary<string, object>();
				answer["request"] = request.Id;
				answer["to"] = new List<object>(request.To);
				result = StandInResult.Success(answer);
				result.RequestID = request.Id;
				result.To = new List<string>(request.To);
			}
			Answer(callback, result);
		}

		public static class Mobile
		{
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
			{
				StandInAppInvite invite = new StandInAppInvite();
				invite.AppLinkUrl = appLinkUrl;
				invite.PreviewImageUrl = previewImageUrl;
				StandInAppInvites.Add(invite);

				StandInResult result;
				if (!IsInitialized)
				{
					result = StandInResult.Failure("FB.Init() has not been called");
				}
				else
				{
					result = StandInResult.Success(new Dictionary<string, object> { { "didComplete", true } });
				}
				Answer(callback, result);
			}
		}

		private static void Answer<T>(FacebookDelegate<T> callback, StandInResult result) where T : IResult
		{
			if (callback != null)
			{
				FacebookStandInRunner.Post(() => callback((T)(IResult)result));
			}
		}

		// The in-memory graph: the logged-in user, StandInFriends, and the app requests received and sent, not deleted.
		private static StandInResult AnswerGraph(string query, HttpMethod method, IDictionary<string, string> formData)
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			if (formData != null)
			{
				foreach (KeyValuePair<string, string> pair in formData)
				{
					parameters[pair.Key] = pair.Value;
				}
			}

			string path = query ?? string.Empty;
			int queryStart = path.IndexOf('?');
			if (queryStart >= 0)
			{
				foreach (string part in path.Substring(queryStart + 1).Split('&'))
				{
					int equals = part.IndexOf('=');
					if (equals > 0)
					{
						parameters[Uri.UnescapeDataString(part.Substring(0, equals))] = Uri.UnescapeDataString(part.Substring(equals + 1));
					}
				}
				path = path.Substring(0, queryStart);
			}
			path = path.Trim('/');
			if (path.StartsWith(StandInUserId + "/", StringComparison.Ordinal) || path == StandInUserId)
			{
				path = "me" + path.Substring(StandInUserId.Length);
			}

			if (method == HttpMethod.GET)
			{
				if (path == "me")
				{
					Dictionary<string, object> me = new Dictionary<string, object>();
					me["id"] = StandInUserId;
					me["name"] = StandInUserFirstName + " " + StandInUserLastName;
					me["first_name"] = StandInUserFirstName;
					me["last_name"] = StandInUserLastName;
					return StandInResult.Success(me);
				}
				if (path == "me/friends")
				{
					List<object> friends = new List<object>();
					foreach (StandInFriend friend in StandInFriends)
					{
						Dictionary<string, object> item = new Dictionary<string, object>();
						item["id"] = friend.Id;
						item["first_name"] = friend.FirstName;
						item["last_name"] = friend.LastName;
						friends.Add(item);
					}
					return Page(friends, parameters);
				}
				if (path == "me/apprequests")
				{
					List<object> requests = new List<object>();
					foreach (StandInAppRequest request in AllRequests())
					{
						if (request.Id != null && !request.Deleted)
						{
							requests.Add(RequestToGraph(request));
						}
					}
					return Page(requests, parameters);
				}
				if (path.EndsWith("/picture", StringComparison.Ordinal))
				{
					StandInResult picture = StandInResult.Success(null);
					picture.Texture = new Texture2D(1, 1);
					return picture;
				}
				StandInAppRequest found = FindRequest(path);
				if (found != null)
				{
					return StandInResult.Success(RequestToGraph(found));
				}
			}
			else if (method == HttpMethod.DELETE)
			{
				StandInAppRequest found = FindRequest(path);
				if (found != null)
				{
					found.Deleted = true;
					return StandInResult.Success(new Dictionary<string, object> { { "success", true } });
				}
			}

			return StandInResult.Failure("(#803) Some of the aliases you requested do not exist: " + path);
		}

		private static IEnumerable<StandInAppRequest> AllRequests()
		{
			foreach (StandInAppRequest request in StandInReceivedRequests)
			{
				yield return request;
			}
			foreach (StandInAppRequest request in StandInSentRequests)
			{
				yield return request;
			}
		}

		private static StandInAppRequest FindRequest(string id)
		{
			foreach (StandInAppRequest request in AllRequests())
			{
				if (request.Id != null && !request.Deleted && request.Id == id)
				{
					return request;
				}
			}
			return null;
		}

		private static Dictionary<string, object> RequestToGraph(StandInAppRequest request)
		{
			Dictionary<string, object> from = new Dictionary<string, object>();
			from["id"] = StandInUserId;
			from["name"] = StandInUserFirstName + " " + StandInUserLastName;
			if (request.FromId != null)
			{
				from["id"] = request.FromId;
				from["name"] = request.FromId;
				foreach (StandInFriend friend in StandInFriends)
				{
					if (friend.Id == request.FromId)
					{
						from["name"] = friend.FirstName + " " + friend.LastName;
					}
				}
			}

			Dictionary<string, object> item = new Dictionary<string, object>();
			item["id"] = request.Id;
			item["from"] = from;
			item["message"] = request.Message ?? string.Empty;
			if (!string.IsNullOrEmpty(request.Data))
			{
				item["data"] = request.Data;
			}
			return item;
		}

		// A Graph page: {"data": [...], "paging": {"cursors": {"before", "after"}}}, "limit" items after the "after" cursor (an index).
		private static StandInResult Page(List<object> all, IDictionary<string, string> parameters)
		{
			int limit = 25;
			int start = 0;
			string value;
			if (parameters.TryGetValue("limit", out value))
			{
				int.TryParse(value, out limit);
				limit = Math.Max(1, limit);
			}
			if (parameters.TryGetValue("after", out value) && int.TryParse(value, out start))
			{
				start++;
			}

			List<object> data = new List<object>();
			for (int i = start; i < all.Count && data.Count < limit; i++)
			{
				data.Add(all[i]);
			}

			Dictionary<string, object> answer = new Dictionary<string, object>();
			answer["data"] = data;
			if (data.Count > 0)
			{
				Dictionary<string, object> cursors = new Dictionary<string, object>();
				cursors["before"] = start.ToString(System.Globalization.CultureInfo.InvariantCulture);
				cursors["after"] = (start + data.Count - 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
				answer["paging"] = new Dictionary<string, object> { { "cursors", cursors } };
			}
			return StandInResult.Success(answer);
		}
	}
}
