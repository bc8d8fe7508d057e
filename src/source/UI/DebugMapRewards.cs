/*
 * A MapRewards subclass whose star count comes from a debug menu value instead of chapter
 * progress. SetupDebugMenu registers an integer entry and an action. The first time the action
 * runs, it replaces the scene's MapRewards with this subclass on the same GameObject. Each run
 * then copies the menu value into StarsCollected.
 */
using leash.core.config;
using leash.core.subsystems;
using UnityEngine;

namespace leash.game
{

public class DebugMapRewards : MapRewards
{
	private const string kUpdateRewardsDebugPath = "Map/Update Debug Map Rewards";
	private const string kStarsCollectedDebugPath = "Map/Map Rewards Stars Collected";
	private static DebugMapRewards s_DebugInstance;

	public int StarsCollected { get; set; }

	public override int GetStarsCollected(int levelIndex)
	{
		// Ignores levelIndex, so every level reports the same count to StarCount requirements.
		return StarsCollected;
	}

	public static void SetupDebugMenu()
	{
		DebugMenu.AddInt(kStarsCollectedDebugPath, 0, 0, 100, null, false);
		DebugMenu.AddAction(kUpdateRewardsDebugPath, UpdateDebugMapRewards);
	}

	private static void UpdateDebugMapRewards(int n)
	{
		if (s_DebugInstance == null)
		{
			var instance = GameObject.FindObjectOfType<MapRewards>();
			var go = instance.gameObject;
			// The new component is added before the old one is destroyed, so the GameObject always
			// holds a rewards component.
			s_DebugInstance = go.AddComponent<DebugMapRewards>();
			Destroy(instance);
		}

		s_DebugInstance.StarsCollected = DebugMenu.GetInt(kStarsCollectedDebugPath, 0);
	}
}
}
