/*
 * Swaps this object's text for the localized m_COPPAString from the "strings" table when the
 * current user is not of age; for users of age the text is left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using leash.core.localization.ui;
using leash.game.localization;

public class StringToggleForCoppa : MonoBehaviour
{
	public string m_COPPAString;

	private void OnEnable()
	{
		if ( !zCurrentUser.instance.IsOfAge )
		{
			// Either a plain Text, a TMPro_LocalizedLabel, or both may be present, and each one
			// found is updated.
			Text text = GetComponent<Text>();
			if ( text != null )
			{
				text.text = PetsLocalization.Get( "strings", m_COPPAString );
			}

			TMPro_LocalizedLabel label = GetComponent<TMPro_LocalizedLabel>();
			if ( label != null )
			{
				label.LocalizedString = PetsLocalization.CreateLocString( "strings", m_COPPAString );
			}
		}
	}
}
