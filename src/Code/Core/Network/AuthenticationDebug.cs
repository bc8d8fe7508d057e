using leash.core.logging;

/// <summary>
/// The debug menu's sign-in actions: sign out of the game server, and sign in again.
/// </summary>
public static class AuthenticationDebug
{
	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Service, "AuthenticationDebug");

	public static void InitDebugMenu()
	{
		DebugMenu.AddAction("Server/Logout", Logout);
		DebugMenu.AddAction("Server/Login", Login);
	}

	private static void Logout(int dummy)
	{
		Authentication.Logout();
	}

	private static void Login(int dummy)
	{
		Authentication.LoginUser((bool success) => s_Log.Info("Login", "Signed in: {0}", success), false);
	}
}
