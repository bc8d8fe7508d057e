/*
 * When enabled, switches this object's localized label to the Play string once the user has logged
 * in at least once; otherwise the label is left unchanged.
 */
using UnityEngine;

using leash.core.localization.ui;
using leash.game.localization;

public class UIPlayLocalButton : MonoBehaviour {

	void OnEnable () {
        if (ZUserKeys.GetBool("HasLoggedInAtLeastOnce", false))
        {
            TMPro_LocalizedLabel label = this.gameObject.GetComponent<TMPro_LocalizedLabel>();
            if (label != null)
            {
                label.text = PetsLocalization.Get("strings", "#Play");
            }
        }
    }
}
