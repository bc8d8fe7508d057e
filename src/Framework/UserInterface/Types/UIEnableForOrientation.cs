/*
 * Turns listed GameObjects on or off by screen orientation; each one is active only when the
 * current orientation is in its list. The current Screen.orientation is applied on enable, and
 * again on each ScreenOrientationChangeEvent until the component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIEnableForOrientation : MonoBehaviour
{
    [System.Serializable]
    public class OrientationDependentObject
    {
        public GameObject m_GameObject;
        public List<ScreenOrientation> m_OnStates;
    }

    public List<OrientationDependentObject> m_StateDependentObjects;

    private void OnEnable()
    {
        ZEventSystem.AddListener<leash.game.ScreenOrientationChangeEvent>(OnOrientationChanged);
        EnableForOrientation(Screen.orientation);
    }

    private void OnDisable()
    {
        ZEventSystem.RemoveListener<leash.game.ScreenOrientationChangeEvent>(OnOrientationChanged);
    }

    private void OnOrientationChanged(leash.game.ScreenOrientationChangeEvent e)
    {
        EnableForOrientation(e.m_orientation);
    }

    private void EnableForOrientation(ScreenOrientation orientation)
    {
        foreach (OrientationDependentObject orientationState in m_StateDependentObjects)
        {
            // An entry with an empty m_OnStates list stays inactive in every orientation.
            bool enable = orientationState.m_OnStates.Contains(orientation);
            UIGlobal.setActiveSafe(orientationState.m_GameObject, enable);
        }
    }
}
