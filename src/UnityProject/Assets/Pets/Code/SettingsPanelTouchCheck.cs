/*
 * Exposes the enabled panel through a static reference, which is cleared again when the panel is
 * disabled.
 */
using UnityEngine;

public class SettingsPanelTouchCheck : MonoBehaviour
{
    public static SettingsPanelTouchCheck Get;

    public Collider m_Collider;

    private void OnEnable()
    {
        Get = this;
    }

    private void OnDisable()
    {
        Get = null;
    }

}
