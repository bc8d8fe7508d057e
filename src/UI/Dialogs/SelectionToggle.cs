/*
 * Shows one of two roots depending on whether the item is selected.
 */
using UnityEngine;

public class SelectionToggle : MonoBehaviour 
{
    public GameObject SelectedRoot;
    public GameObject UnselectedRoot;

    public void SetSelected(bool selected)
    {
        UIGlobal.setActiveSafe(SelectedRoot, selected); 
        UIGlobal.setActiveSafe(UnselectedRoot, !selected); 
    }
}
