/*
 * Sets m_LabelToSet's text when executed. It uses either a built-in string or a localized string
 * looked up by key m_SetTo in the "strings" table, then ends at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using leash.core.localization.ui;
using leash.game.localization;

public class ToggleCaseSetLabel : ToggleGroups.ToggleSpecialCase
{
	public TMPro_LocalizedLabel m_LabelToSet;
	public string m_SetTo;
	public bool m_UseBuiltInStrings = false;
	
	public override IEnumerator Execute()
	{
		if(m_UseBuiltInStrings)
		{
			m_LabelToSet.SetBuiltInString(m_SetTo);
		}
		else
		{
			m_LabelToSet.LocalizedString = PetsLocalization.CreateLocString("strings", m_SetTo);
		}
		yield break;
	}
};
