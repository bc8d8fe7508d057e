using System.Collections.Generic;
using leash.core.debug;
using leash.game.debug;
using UnityEngine;

/// <summary>
/// The debug HUD's pages, and the debug menu items ("Debug HUD/page name") that turn each on and off.
/// </summary>
public static class DebugHUD
{
	/// <summary>
	/// HUD ticks a second (one a frame): a page that updates once a second has this many ticks between updates.
	/// </summary>
	public const int TicksPerSecond = 30;

	private const string kDebugMenuFolder = "Debug HUD/";

	private static List<IDebugHUD> s_Pages;

	public static void AddDebugMenuItems()
	{
		if (s_Pages == null)
		{
			s_Pages = new List<IDebugHUD>
			{
				new TimeHUD(),
				new ObjectCountHUD(typeof(GameObject)),
				new SynergyIDDebugHUD(),
				new AchievementDebugHUD(),
				Singleton<PrefabberDebugHUD>.Instance
			};
		}

		foreach (IDebugHUD page in s_Pages)
		{
			IDebugHUD hudPage = page;
			DebugMenu.AddBool(kDebugMenuFolder + hudPage.Name, false, (bool bEnabled) =>
			{
				if (bEnabled)
				{
					hudPage.OnHUDEnabled();
				}
				else
				{
					hudPage.OnHUDDisabled();
				}
			});
		}
	}
}
