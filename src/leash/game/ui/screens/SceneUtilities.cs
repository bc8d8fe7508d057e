using UnityEngine;

/// <summary>
/// Helpers for building into the scene: AddChild makes an instance of a prefab under a parent, and
/// FindCameraForLayer finds the camera that shows a layer.
/// </summary>
public static class SceneUtilities
{
	/// <summary>
	/// An instance of prefab as a child of parent, at the parent's origin with the prefab's local rotation
	/// and scale, on the parent's layer. Null when there is no prefab.
	/// </summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		if (prefab == null)
		{
			return null;
		}

		GameObject child = Object.Instantiate<GameObject>(prefab);
		child.name = prefab.name;
		if (parent != null)
		{
			Transform t = child.transform;
			t.SetParent(parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = prefab.transform.localRotation;
			t.localScale = prefab.transform.localScale;
			SetLayer(child, parent.layer);
		}
		return child;
	}

	/// <summary>
	/// The enabled camera on that layer, else the main camera.
	/// </summary>
	public static Camera FindCameraForLayer(int layer)
	{
		foreach (Camera camera in Camera.allCameras)
		{
			if (camera != null && camera.isActiveAndEnabled && camera.gameObject.layer == layer)
			{
				return camera;
			}
		}
		return Camera.main;
	}

	private static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform)
		{
			SetLayer(child.gameObject, layer);
		}
	}
}
