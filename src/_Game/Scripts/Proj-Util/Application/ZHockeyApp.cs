/// <summary>
/// The crash reporter's switches: ExceptionLogging (off for live builds without purchases) and IsGameCorrupt, set
/// when the player's data was found unreadable, which zApplication then tells the player about once (it clears it).
/// </summary>
public static class ZHockeyApp
{
	static ZHockeyApp()
	{
		ExceptionLogging = true;
	}

	public static bool ExceptionLogging { get; set; }

	public static bool IsGameCorrupt { get; set; }
}
