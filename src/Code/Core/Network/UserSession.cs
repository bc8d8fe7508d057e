using System.Collections.Generic;

/// <summary>
/// The player's session with the game server: the user id and session key that authenticated requests carry
/// (headers user_id and session_key), the country the server located the player in, and the linked social accounts.
/// </summary>
public class UserSession
{
	public const string kUnknownCountry = "ZZ";

	public UserSession( string userID, string sessionID, string country )
	{
		UserID = userID;
		SessionID = sessionID;
		Country = string.IsNullOrEmpty( country ) ? kUnknownCountry : country;
		SocialIdentities = new List<UserIdentity>();
	}

	public string UserID { get; private set; }

	public string SessionID { get; private set; }

	public string Country { get; private set; }

	public List<UserIdentity> SocialIdentities { get; private set; }

	/// <summary>
	/// The linked account of the given type; null when none is linked.
	/// </summary>
	public UserIdentity FindUserIdentity( IdentityType type )
	{
		for ( int i = 0; i < SocialIdentities.Count; i++ )
		{
			if ( SocialIdentities[i].Type == type )
			{
				return SocialIdentities[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Forgets the linked account with that social network id.
	/// </summary>
	public void RemoveUserIdentity( string externalID )
	{
		SocialIdentities.RemoveAll( identity => identity.ExternalID == externalID );
	}
}
