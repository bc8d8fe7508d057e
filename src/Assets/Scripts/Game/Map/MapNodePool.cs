using UnityEngine;

/// <summary>
/// Builds the saga map's nodes from the node prefabs, under the zone that shows them (under the map's
/// root when no zone is given).
/// </summary>
public class MapNodePool
{
	private readonly Transform m_Root;

	public MapNodePool(Transform root)
	{
		m_Root = root;
	}

	public MapNode GetNode(GameObject prefab, Transform parent)
	{
		GameObject go = Prefabber.Build(prefab, parent != null ? parent : m_Root, true);
		if (go == null)
		{
			return null;
		}

		go.SetActive(true);
		return go.GetComponent<MapNode>();
	}
}
