using System.Collections.Generic;

/// <summary>
/// The debug HUD's list of the local notifications posted when the game last went to the background.
/// </summary>
public static class LocalNotificationHUD
{
	private static readonly List<string> s_Lines = new List<string>();

	public static IList<string> Lines
	{
		get { return s_Lines.AsReadOnly(); }
	}

	public static void Clear()
	{
		s_Lines.Clear();
	}

	public static void WriteLine( string line )
	{
		s_Lines.Add( line );
	}
}
