using System.Collections.Generic;
using leash.core.logging;
using leash.game.debug;
using UnityEngine;

/// <summary>
/// Builds prefabs. The static Build makes an instance of a prefab as a child of a transform (or, when
/// not as a child, at the transform's position). A Prefabber component builds the prefabs of its own
/// list under itself: all of them (BuildAll, as GameStartup does once the subsystems are up) or one.
/// Each instance built from the list is handed to the PrefabberPostInitializeSetup components beside it.
/// </summary>
public class Prefabber : MonoBehaviour
{
	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "Prefabber");

	[SerializeField]
	private List<GameObject> m_Prefabs = new List<GameObject>();

	[SerializeField]
	private bool m_BuildAsChildren = true;

	public static GameObject Build(GameObject prefab, Transform tParent = null, bool bAsChild = true)
	{
		if (prefab == null)
		{
			s_Log.Warning("Build", "No prefab to build under {0}", (tParent != null) ? tParent.name : "the scene root");
			return null;
		}

		GameObject instance = Object.Instantiate<GameObject>(prefab);
		if (tParent != null)
		{
			if (bAsChild)
			{
				instance.transform.SetParent(tParent, false);
			}
			else
			{
				instance.transform.position = tParent.position;
			}
		}

		Singleton<PrefabberDebugHUD>.Instance.RegisterInstantiation(prefab.name, false);
		return instance;
	}

	public GameObject Build(int nIndex)
	{
		if (nIndex < 0 || nIndex >= m_Prefabs.Count)
		{
			s_Log.Warning("Build", "{0} has no prefab {1} (it has {2})", name, nIndex, m_Prefabs.Count);
			return null;
		}

		GameObject instance = Build(m_Prefabs[nIndex], transform, m_BuildAsChildren);
		if (instance != null)
		{
			foreach (PrefabberPostInitializeSetup setup in GetComponents<PrefabberPostInitializeSetup>())
			{
				setup.TrySetup(instance);
			}
		}
		return instance;
	}

	public void BuildAll()
	{
		for (int i = 0; i < m_Prefabs.Count; i++)
		{
			Build(i);
		}
	}
}
