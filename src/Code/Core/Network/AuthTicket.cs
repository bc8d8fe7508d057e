using UnityEngine;

/// <summary>
/// The ids the player is known by on the game server: the device's anonymous id that signs the player in,
/// and the user id of the current session.
/// </summary>
public static class AuthTicket
{
	/// <summary>
	/// The anonymous (device) id the player signs in with.
	/// </summary>
	public static string AnonymousId
	{
		get { return SystemInfo.deviceUniqueIdentifier; }
	}

	/// <summary>
	/// The game server's id of the signed-in player; empty while there is no session.
	/// </summary>
	public static string UserId
	{
		get
		{
			UserSession session = Authentication.Session;
			return session != null ? session.UserID : string.Empty;
		}
	}
}
