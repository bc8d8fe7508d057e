/*
 * Fills a dialog's title and body labels with localized strings looked up by key in the "strings"
 * table. A label keeps its current text when it is unassigned or its key is null or empty.
 */
using leash.core.localization.ui;
using leash.game.localization;
using UnityEngine;

public class UISimpleDialog : MonoBehaviour{
	public TMPro_LocalizedLabel m_TitleText;
	public TMPro_LocalizedLabel m_BodyText;

	public void Init(string titleKey, string bodyKey){
		if (this.m_TitleText != null && !string.IsNullOrEmpty (titleKey)) {
			this.m_TitleText.LocalizedString = PetsLocalization.CreateLocString ("strings", titleKey, new object[0]);
		}
		if (this.m_BodyText != null && !string.IsNullOrEmpty (bodyKey)) {
			this.m_BodyText.LocalizedString = PetsLocalization.CreateLocString ("strings", bodyKey, new object[0]);
		}
	}
}
