/*
 * Keeps sets of game objects so they can be destroyed together, shown or hidden on pause, or
 * destroyed on quit. Add always puts an object in the destroy set, and optionally in the pause and
 * quit sets. Destroy removes everything in the destroy set and empties the pause set. Pause
 * destroys the quit objects when quitting, then shows or hides the pause objects.
 */
using System.Collections.Generic;
using UnityEngine;
public class GOTracker
{
    HashSet<GameObject> destroyList = new HashSet<GameObject>();
    HashSet<GameObject> pauseList = new HashSet<GameObject>();
    HashSet<GameObject> quitKill = new HashSet<GameObject>();

    public void Add(GameObject go, bool bPauseDeactivate = false, bool bQuitKill = false)
    {
        destroyList.Add(go);
        if (bPauseDeactivate)
        {
            pauseList.Add(go);
        }

        if (bQuitKill)
        {
            quitKill.Add(go);
        }

        // Drops entries that were destroyed elsewhere, because Unity's overloaded == reports
        // destroyed objects as null.
        HashSetFix.RemoveItemsWhere(destroyList, g => g == null);
        HashSetFix.RemoveItemsWhere(pauseList, g => g == null);
    }

    public void Destroy()
    {
        foreach (GameObject go in destroyList)
        {
            ZDestroy.Destroy(go);
        }

        destroyList.Clear();
        pauseList.Clear();
    }

    public void Pause(bool bPause, bool bQuitting)
    {
        if (bQuitting)
        {
            foreach(GameObject go in quitKill)
            {
                ZDestroy.Destroy(go);
            }

            quitKill.Clear();
        }

        HashSetFix.RemoveItemsWhere(pauseList, g => g == null);
        foreach (GameObject go in pauseList)
        {
            go.SetActive(!bPause);
        }
    }
}
