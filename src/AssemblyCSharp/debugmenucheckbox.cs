/*
 * Binds a debug menu item's bool to a toggle. Setup flags a sync that the next Update performs
 * once. Clicks send the item the inverse of the toggle's current state.
 */
using leash.core.debug;
using UnityEngine;

public class debugmenucheckbox : debugmenucomponent
{
    public UnityEngine.UI.Button checkbox;
    public ToggleElement toggle;

    private bool m_PostUpdateNeeded;

    public override void SetupComponent()
    {
        base.SetupComponent();
        m_PostUpdateNeeded = true;
    }

    public void Update()
    {
        if (m_PostUpdateNeeded)
        {
            toggle.SetState(oItem.GetBool());
            m_PostUpdateNeeded = false;
        }
    }

    public void OnCheckBoxClicked()
    {
        oItem.UpdateBoolValue(!toggle.GetState(), false);
    }
}
