/*
 * A checkbox whose state is the active flag of its checkmark object. Each change is reported to an
 * optional callback.
 */
using UnityEngine;
using System;

public class UGUIToggle : MonoBehaviour
{
    public GameObject m_Checkmark;

    private Action<bool> m_Callback;

    public bool value
    {
        get { return m_Checkmark.activeSelf; }
        set { SetSelected(value); }
    }

    public void SetCallback(Action<bool> callback)
    {
        m_Callback = callback;
    }

    public void SetSelected(bool selected)
    {
        if (m_Checkmark != null)
        {
            m_Checkmark.SetActive(selected);
        }

        if (m_Callback != null)
        {
            // The callback gets the state read back from the checkmark rather than the argument
            // passed in.
            m_Callback(value);
        }
    }

    public void Toggle()
    {
        if (m_Checkmark != null)
        {
            // Flips the state: an active checkmark is turned off, and an inactive one is turned
            // on.
            m_Checkmark.SetActive(!value);
        }

        if (m_Callback != null)
        {
            m_Callback(value);
        }
    }
}
