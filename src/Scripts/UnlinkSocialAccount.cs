using System.Collections.Generic;
using leash.core.logging;
using leash.core.network;

/// <summary>
/// Unlinks a social account (Facebook, Google Play, Game Center) from the signed-in user, on the game
/// server and in the session (the debug menu's "Unlink ... Identity" actions).
/// </summary>
public class UnlinkSocialAccount : Singleton<UnlinkSocialAccount>
{
	public const string kUnlinkEndpoint = "/rest/user/{0}/identity/unlink";

	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Service, "UnlinkSocialAccount");

	public void Unlink(IdentityType type)
	{
		UserSession session = Authentication.Session;
		UserIdentity identity = session != null ? session.FindUserIdentity(type) : null;
		if (identity == null)
		{
			s_Log.Info("Unlink", "No {0} account is linked.", type);
			return;
		}

		Dictionary<string, object> body = new Dictionary<string, object>();
		body["identityType"] = type.ToString();
		body["externalId"] = identity.ExternalID;

		new HTTPRequest(Singleton<GAEHelper>.Instance.CreateUri(kUnlinkEndpoint, session.UserID))
			.WithPostMethod()
			.WithUser(session.UserID)
			.WithSessionKey(session.SessionID)
			.WithContentType("application/json")
			.WithData(MiniJSON.Json.Serialize(body), "application/json")
			.WithCallback((HTTPResponse response) =>
			{
				if (response.IsSuccess)
				{
					session.RemoveUserIdentity(identity.ExternalID);
					s_Log.Info("Unlink", "Unlinked the {0} account.", type);
				}
				else
				{
					s_Log.Warning("Unlink", "Unlink failed ({0}): {1}", response.StatusCode, response.Error);
				}
			})
			.Send();
	}
}
