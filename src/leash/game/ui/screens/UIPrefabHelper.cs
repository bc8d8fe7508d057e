/*
 * Spawns prefab copies under marker objects set in the inspector, and empties those markers again.
 * Build can call Clear first. It then puts a copy of each listed prefab under its marker, or only
 * under one chosen marker, and gives each copy the marker's layer. Clear empties every marker,
 * whichever one Build was asked to fill.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class UIPrefabMarker
{
    public GameObject m_Prefab;
    public GameObject m_Marker;
}

public class UIPrefabHelper : MonoBehaviour
{
    public List<UIPrefabMarker> prefabMarkers = new List<UIPrefabMarker>();

    public void Clear()
    {
        if (prefabMarkers != null)
        {
            foreach (UIPrefabMarker marker in prefabMarkers)
            {
                if (marker != null)
                {
                    UIGlobal.DestroyChildren(marker.m_Marker);

                    // Any children still attached after DestroyChildren are detached here. This
                    // brings the marker's childCount to zero at once, so the only children left
                    // under it are the copies built next.
                    while (marker.m_Marker.transform.childCount > 0)
                    {
                        marker.m_Marker.transform.GetChild(0).SetParent(null);
                    }
                }
            }
        }
    }

    public List<GameObject> Build(GameObject whichMarker = null, bool bClear = true)
    {
        List<GameObject> objs = new List<GameObject>();

        if (bClear)
            Clear();

        if (prefabMarkers != null)
        {
            for (int i = 0, len = prefabMarkers.Count; i < len; ++i)
            {
                UIPrefabMarker marker = prefabMarkers[i];

                if (marker != null)
                {
                    // A null whichMarker fills every marker. Otherwise only entries whose marker
                    // is that object are filled, so two entries sharing one marker give two
                    // copies.
                    if (whichMarker == null || whichMarker == marker.m_Marker)
                    {
                        GameObject child = SceneUtilities.AddChild(marker.m_Marker, marker.m_Prefab);
                        UIGlobal.SetLayer(child, marker.m_Marker.layer);
                        objs.Add(child);
                    }
                }
            }
        }

        return objs;
    }
}
