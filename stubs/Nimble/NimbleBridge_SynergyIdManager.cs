// Stand-in for EA Nimble's NimbleBridge_SynergyIdManager: no Synergy connection, so no Synergy id unless a test sets one.
using System.Collections.Generic;

public class NimbleBridge_SynergyIdManager
{
	private static readonly NimbleBridge_SynergyIdManager s_Instance = new NimbleBridge_SynergyIdManager();
	private static readonly List<string> s_Logins = new List<string>();

	// Stand-in only: the Synergy id GetSynergyId answers (default empty: not connected).
	public static string StandInSynergyId = string.Empty;

	// Stand-in only: the "synergyId/appId" pairs passed to Login, in order.
	public static List<string> StandInLogins
	{
		get
		{
			lock (s_Logins)
			{
				return new List<string>(s_Logins);
			}
		}
	}

	public static void StandInReset()
	{
		StandInSynergyId = string.Empty;
		lock (s_Logins)
		{
			s_Logins.Clear();
		}
	}

	public static NimbleBridge_SynergyIdManager GetComponent()
	{
		return s_Instance;
	}

	public string GetSynergyId()
	{
		return StandInSynergyId ?? string.Empty;
	}

	public NimbleBridge_Error Login(string synergyId, string appId)
	{
		lock (s_Logins)
		{
			s_Logins.Add(synergyId + "/" + appId);
		}
		return NimbleBridge_Error.None;
	}
}
