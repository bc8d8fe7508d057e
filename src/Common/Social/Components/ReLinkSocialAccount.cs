using System;
using System.Collections.Generic;
using UnityEngine;
using leash.core.logging;
using leash.core.network;

/// <summary>
/// Settles a social account that the game server has already linked to another user (LinkSocialAccount's 409 answer).
/// Keeping the local account moves the social account's link to the signed-in user. Otherwise the player takes the
/// other account: the device's anonymous id is moved to that user and the player signs in again, which loads that
/// account's game state (zCurrentUser reloads on AuthenticationSuccessEvent).
/// </summary>
public static class ReLinkSocialAccount
{
	public const string kRelinkEndpoint = "/rest/user/{0}/identity/relink";

	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Service, "ReLinkSocialAccount");

	public static void RelinkAccount(ISocialService socialService, string conflictUserId, bool keepLocalAccount, LinkSocialAccountCallback callback)
	{
		UserSession session = Authentication.Session;
		if (session == null || socialService == null || string.IsNullOrEmpty(socialService.UserID) || string.IsNullOrEmpty(conflictUserId))
		{
			s_Log.Warning("RelinkAccount", "Cannot re-link: no session, social account or conflicting user");
			InvokeCallback(callback, false, false);
			return;
		}

		List<Dictionary<string, object>> identities = new List<Dictionary<string, object>>();
		if (keepLocalAccount)
		{
			s_Log.Info("RelinkAccount", "Moving the {0} account to user {1}", socialService.SocialServiceType, session.UserID);
			identities.Add(MakeIdentity(socialService));
			SendRelink(session, session.UserID, identities, (success) => InvokeCallback(callback, success, false));
		}
		else
		{
			s_Log.Info("RelinkAccount", "Switching to user {0}", conflictUserId);
			identities.Add(MakeAnonymousIdentity());
			SendRelink(session, conflictUserId, identities, (success) => SignInAgain(success, callback));
		}
	}

	/// <summary>
	/// The relink request's description of a social service's signed-in account.
	/// </summary>
	internal static Dictionary<string, object> MakeIdentity(ISocialService socialService)
	{
		Dictionary<string, object> identity = new Dictionary<string, object>();
		identity["identityType"] = LinkSocialAccount.ToIdentityType(socialService.SocialServiceType).ToString();
		identity["externalId"] = socialService.UserID;
		identity["credentials"] = socialService.ExternalAuthCode ?? string.Empty;
		return identity;
	}

	/// <summary>
	/// The relink request's description of this device's anonymous id.
	/// </summary>
	internal static Dictionary<string, object> MakeAnonymousIdentity()
	{
		Dictionary<string, object> identity = new Dictionary<string, object>();
		identity["identityType"] = IdentityType.anonymous.ToString();
		identity["externalId"] = AuthTicket.AnonymousId;
		identity["credentials"] = string.Empty;
		return identity;
	}

	/// <summary>
	/// Asks the game server to link the identities to the user toUserId, wherever they are linked now.
	/// The session's own list of identities follows the answer.
	/// </summary>
	internal static void SendRelink(UserSession session, string toUserId, List<Dictionary<string, object>> identities, Action<bool> done)
	{
		Dictionary<string, object> body = new Dictionary<string, object>();
		body["toUserId"] = toUserId;
		body["identities"] = identities;

		new HTTPRequest(Singleton<GAEHelper>.Instance.CreateUri(kRelinkEndpoint, session.UserID))
			.WithPostMethod()
			.WithUser(session.UserID)
			.WithSessionKey(session.SessionID)
			.WithContentType("application/json")
			.WithData(MiniJSON.Json.Serialize(body), "application/json")
			.WithCallback((HTTPResponse response) =>
			{
				bool success = response.IsSuccess;
				if (success)
				{
					ApplyAnswer(session, response.Result);
				}
				else
				{
					s_Log.Warning("SendRelink", "Re-link failed ({0}): {1}", response.StatusCode, response.Error);
				}
				done(success);
			})
			.Send();
	}

	/// <summary>
	/// Signs the player in again after the device moved to another user; the callback reports an existing link.
	/// </summary>
	internal static void SignInAgain(bool relinked, LinkSocialAccountCallback callback)
	{
		if (!relinked)
		{
			InvokeCallback(callback, false, true);
			return;
		}

		Authentication.Logout();
		Authentication.LoginUser((bool success) =>
		{
			s_Log.Info("SignInAgain", "Signed in again: {0}", success);
			InvokeCallback(callback, success, true);
		}, forceDevice: false);
	}

	private static void ApplyAnswer(UserSession session, string result)
	{
		Dictionary<string, object> answer = null;
		try
		{
			answer = MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;
		}
		catch (Exception)
		{
		}

		object identities = null;
		if (answer != null)
		{
			answer.TryGetValue("identities", out identities);
		}

		List<object> linked = identities as List<object>;
		if (linked == null)
		{
			s_Log.Warning("ApplyAnswer", "Unreadable re-link answer: {0}", result);
			return;
		}

		foreach (object item in linked)
		{
			Dictionary<string, object> link = item as Dictionary<string, object>;
			if (link == null)
			{
				continue;
			}

			IdentityType type = (IdentityType)Enum.Parse(typeof(IdentityType), Convert.ToString(link["type"]), true);
			string externalId = Convert.ToString(link["externalId"]);
			string userId = Convert.ToString(link["userId"]);

			session.RemoveUserIdentity(externalId);
			if (userId == session.UserID && type != IdentityType.anonymous)
			{
				UserIdentity identity = new UserIdentity();
				identity.ID = Convert.ToString(link["id"]);
				identity.UserID = userId;
				identity.ExternalID = externalId;
				identity.Type = type;
				session.SocialIdentities.Add(identity);
			}
		}
	}

	private static void InvokeCallback(LinkSocialAccountCallback callback, bool success, bool existingLink)
	{
		if (callback != null)
		{
			LinkSocialAccountResult result = new LinkSocialAccountResult(success);
			result.ExistingLink = existingLink;
			callback(ref result);
		}
	}
}
