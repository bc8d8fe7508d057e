using UnityEngine;

/// <summary>
/// Add this to your global object that needs to be parented
/// under global root
/// </summary>
public class GlobalRootParenter : MonoBehaviour
{
	void Awake()
    {
        // GlobalRoot.Instance must be available when this object wakes, because reparenting
        // happens in Awake.
        transform.parent = GlobalRoot.Instance.transform;
	}
}
