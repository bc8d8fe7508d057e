/// <summary>
/// Raised to log where the player is in the game (for crash reports).
/// </summary>
public class HockeyAppLogEvent : ZGameEvent
{
	public string m_sLog;

	public HockeyAppLogEvent(string sLog)
	{
		m_sLog = sLog;
	}
}
