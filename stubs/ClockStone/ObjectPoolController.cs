// Stand-in for ClockStone Audio Toolkit's ObjectPoolController (plain: no pooling; instantiates and destroys through UnityEngine.Object).
using UnityEngine;

public static class ObjectPoolController
{
	public static GameObject Instantiate(GameObject prefab)
	{
		return Object.Instantiate(prefab);
	}

	public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		return Object.Instantiate(prefab, position, rotation);
	}

	public static void Destroy(GameObject obj)
	{
		Object.Destroy(obj);
	}
}
