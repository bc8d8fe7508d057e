/*
 * Sets a dialog's localized title and description from keys in the "strings" table. Each assigned
 * label is updated without checking whether its key is null or empty.
 */
using leash.core.localization.ui;
using leash.game.localization;
using UnityEngine;

public class UISystemDialog : MonoBehaviour{
	public TMPro_LocalizedLabel m_Title;
	public TMPro_LocalizedLabel m_Description;

	public void Init(string titleKey, string descriptionKey){
		if (this.m_Title != null) {
			this.m_Title.LocalizedString = PetsLocalization.CreateLocString ("strings", titleKey, new object[0]);
		}
		if (this.m_Description != null) {
			this.m_Description.LocalizedString = PetsLocalization.CreateLocString ("strings", descriptionKey, new object[0]);
		}
	}
}
