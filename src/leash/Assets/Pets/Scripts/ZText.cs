/*
 * Text component that treats strings starting with "#" as localization keys and turns literal
 * backslash-n pairs into newlines.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Pets.Scripts.Bigfoot;
using leash.game.localization;

[AddComponentMenu("UI/ZText", 11)]
public class ZText : Text
{
	public override string text
	{
		get
		{
			return base.text;
		}
		set
		{
			// string identifier
			if (value != null && value.StartsWith("#"))
			{
				base.text = PetsLocalization.Get("strings", value).Replace("\\n", "\n");
			}
			else
			{
                base.text = value == null ? null : value.Replace("\\n", "\n");
            }
		}
	}

    protected override void Awake() 
    {
        // In play mode a serialized "#" key is resolved once here; unlike the setter, no newline
        // replacement happens.
        if (m_Text.StartsWith ("#") && Application.isPlaying)
			m_Text = PetsLocalization.Get("strings", m_Text);
	}
}
