/// <summary>
/// Ordinal from anonymous = 0; reordering changes stored values.
/// </summary>
public enum IdentityType
{
	anonymous,	// please store the player id in the tokenized session for the server
	facebook,	// please read auth_code from tokenized session and save to FB_AUTH_TOKEN in the server metric "user.fb.token"
	gamecenter, // auth code is handled directly from game
	googleplay, // auth code is handled directly from game
}

/// <summary>
/// None is zero, so a default value means no operation.
/// </summary>
public enum ESyncOpType
{
    // placeholder
    None = 0,

    // facebook op types
    LoginToFacebook,
    LogoutFacebook,
    RequestPostPermission,
    RetrieveFacebookIcon,
    RetrieveAppRequests,
}
