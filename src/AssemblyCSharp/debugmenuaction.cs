using leash.core.debug;
using UnityEngine;

public class debugmenuaction : debugmenucomponent
{
    // Use this for initialization
    void Start()
    {
    }
    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Forwards a button press to the item's action handler; this row keeps no state of its own.
    /// </summary>
    public void OnButtonPressed()
    {
        oItem.UpdateActionValue();
    }
}
