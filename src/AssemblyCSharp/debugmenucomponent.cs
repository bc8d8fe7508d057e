using UnityEngine;
using leash.game.localization;
using leash.core.debug;
using leash.core.localization.ui;

/// <summary>
/// Base for debug menu rows; subclasses call base.SetupComponent so the name label is set.
/// </summary>
public class debugmenucomponent : MonoBehaviour
{
    public TMPro_LocalizedLabel NameLabel;
    [HideInInspector]
    public string NameString;
    public DebugMenuItem oItem;

    // Use this for initialization
    void Start()
    {
    }
    // Update is called once per frame
    void Update()
    {
    }

    public virtual void SetupComponent()
    {
        // NameString must already be assigned; NameLabel must be wired.
        NameLabel.text = NameString;
    }
}
