using System.Collections.Generic;
using leash.core.logging;

/// <summary>
/// Takes the account that a newly connected Facebook account is already linked to, bringing along this device's
/// anonymous id and the signed-in platform account (Google Play, Game Center): all move to that user on the game
/// server and the player signs in again, which loads that account's game state.
/// </summary>
public static class ReLinkAllSocialAccount
{
	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Service, "ReLinkAllSocialAccount");

	public static void RelinkAllAccount(FacebookService facebook, ISocialService platform, string conflictUserId, LinkSocialAccountCallback callback)
	{
		UserSession session = Authentication.Session;
		if (session == null || string.IsNullOrEmpty(conflictUserId))
		{
			s_Log.Warning("RelinkAllAccount", "Cannot re-link: no session or conflicting user");
			ReLinkSocialAccount.SignInAgain(false, callback);
			return;
		}

		List<Dictionary<string, object>> identities = new List<Dictionary<string, object>>();
		identities.Add(ReLinkSocialAccount.MakeAnonymousIdentity());
		if (platform != null && platform.IsLoggedIn && !string.IsNullOrEmpty(platform.UserID))
		{
			identities.Add(ReLinkSocialAccount.MakeIdentity(platform));
		}

		s_Log.Info("RelinkAllAccount", "Switching to user {0} (the Facebook account {1}'s), with {2} accounts of this device", conflictUserId, facebook != null ? facebook.UserID : string.Empty, identities.Count);
		ReLinkSocialAccount.SendRelink(session, conflictUserId, identities, (success) => ReLinkSocialAccount.SignInAgain(success, callback));
	}
}
