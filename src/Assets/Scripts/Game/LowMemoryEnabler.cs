/*
 * On every enable, sets the first list active and the second inactive on low-memory devices, and
 * the reverse otherwise. Null entries are skipped.
 */
using UnityEngine;

public class LowMemoryEnabler : MonoBehaviour
{
    public GameObject[] m_LowMemoryEnableObjects;
    public GameObject[] m_LowMemoryDisableObjects;

	private void OnEnable ()
    {
        bool bIsLowMemory = zApplication.isLowMemoryDevice;
        SetObjectsActive( m_LowMemoryEnableObjects, bIsLowMemory );
        SetObjectsActive( m_LowMemoryDisableObjects, !bIsLowMemory );
	}

    private static void SetObjectsActive( GameObject[] gameObjects, bool bEnable )
    {
        foreach ( GameObject go in gameObjects )
        {
            if ( go != null )
            {
                go.SetActive( bEnable );
            }
        }
    }
}
