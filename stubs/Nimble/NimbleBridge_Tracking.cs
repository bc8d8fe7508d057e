// Stand-in for EA Nimble's NimbleBridge_Tracking (Synergy tracking): sends nothing; records the events it is given.
using System.Collections.Generic;

public class NimbleBridge_Tracking
{
	public class StandInEvent
	{
		public string EventType;
		public Dictionary<string, string> Parameters;
	}

	private static readonly NimbleBridge_Tracking s_Instance = new NimbleBridge_Tracking();
	private static readonly List<StandInEvent> s_Events = new List<StandInEvent>();
	private static bool s_Enabled = true;

	// Stand-in only: the events logged while tracking was enabled, in order (what Synergy would have been sent).
	public static List<StandInEvent> StandInEvents
	{
		get
		{
			lock (s_Events)
			{
				return new List<StandInEvent>(s_Events);
			}
		}
	}

	public static void StandInReset()
	{
		lock (s_Events)
		{
			s_Events.Clear();
			s_Enabled = true;
		}
	}

	public static NimbleBridge_Tracking GetComponent()
	{
		return s_Instance;
	}

	public void SetEnabled(bool enabled)
	{
		s_Enabled = enabled;
	}

	public bool IsEnabled()
	{
		return s_Enabled;
	}

	public void LogEvent(string eventType, Dictionary<string, string> parameters)
	{
		lock (s_Events)
		{
			if (!s_Enabled)
			{
				return;
			}
			s_Events.Add(new StandInEvent
			{
				EventType = eventType,
				Parameters = parameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(parameters),
			});
		}
	}
}
