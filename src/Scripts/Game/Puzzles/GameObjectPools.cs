using UnityEngine;

/// <summary>
/// The puzzle's pool of reusable objects (score pops, match borders...): the puzzle hands it the transform
/// that holds the pooled objects. GameObjectPools.get is the puzzle's while it is enabled.
/// </summary>
public class GameObjectPools : MonoBehaviour
{
	public static GameObjectPools get { get; set; }

	public Transform root { get; private set; }

	public void Setup(Transform tRoot)
	{
		root = tRoot;
	}
}
