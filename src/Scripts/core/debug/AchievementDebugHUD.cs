/*
 * A debug HUD page. On each update it writes an "Achievements" heading and then every line from a
 * static list to the top-right area. Any code can append lines with WriteLine and empty the list
 * with ClearHUD. Lines persist until cleared.
 */
using System.Collections.Generic;

namespace leash.core.debug
{
	internal class AchievementDebugHUD : IDebugHUD
	{
		public static List<string> s_Lines = new List<string>();
		public string Name { get { return "Achievement HUD"; } }
		public int TicksBetweenUpdates { get { return DebugHUD.TicksPerSecond; } }

		public void OnHUDDisabled() {}
		public void OnHUDEnabled() {}
		public void UpdateHUD(DebugHUDData data)
		{
			data.TopRight.AppendLine ("Achievements");
			foreach (string line in s_Lines)
			{
				data.TopRight.AppendLine(line);
			}
		}

		public static void ClearHUD()
		{
			s_Lines.Clear ();
		}

		public static void WriteLine(string message)
		{
			s_Lines.Add (message);
		}
	}
}
