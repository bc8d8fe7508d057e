using System.Collections.Generic;
using leash.core.logging;
using UnityEngine;

/// <summary>
/// Builds its prefabs (debug tools) only in a build that is not final, that is one with the cheats
/// compiled in (PETS_CHEATS, as DisableIfCheatsDisabled reads it). In a final build Build does nothing.
/// </summary>
public class BuildIfNotFinal : MonoBehaviour
{
	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "BuildIfNotFinal");

	[SerializeField]
	private List<GameObject> m_Prefabs = new List<GameObject>();

	public void Build()
	{
#if PETS_CHEATS
		foreach (GameObject prefab in m_Prefabs)
		{
			Prefabber.Build(prefab, transform, true);
		}
#else
		s_Log.Info("Build", "Final build: {0} prefabs not built", m_Prefabs.Count);
#endif
	}
}
