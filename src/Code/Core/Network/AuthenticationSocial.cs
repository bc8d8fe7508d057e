/// <summary>
/// Authentication's check of the social accounts linked to the session.
/// </summary>
public static partial class Authentication
{
	/// <summary>
	/// Whether the social service's signed-in account is one of the session's linked accounts.
	/// </summary>
	public static bool IsAccountLinked( ISocialService socialService )
	{
		UserSession session = Session;
		if ( session == null || socialService == null || string.IsNullOrEmpty( socialService.UserID ) )
		{
			return false;
		}

		IdentityType type = LinkSocialAccount.ToIdentityType( socialService.SocialServiceType );
		UserIdentity identity = session.FindUserIdentity( type );
		return identity != null && identity.ExternalID == socialService.UserID;
	}
}
