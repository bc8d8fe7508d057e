/*
 * Fills the character unlock dialog with a sprite, a material, and a name and description from the
 * "strings" table. Each element is optional and is skipped when unassigned.
 */
using leash.core.localization.ui;
using leash.game.ui;
using UnityEngine;

using UnityEngine.UI;
using equip;
using leash.game.localization;

public class UICharacterUnlockDialog : UILeashDialog
{
    public Image m_CharacterImage;

    public TMPro_LocalizedLabel m_CharacterName;
    public TMPro_LocalizedLabel m_CharacterDescription;

    public void Init(Sprite imageName, Material characterMaterial, string characterNameKey, string charDescKey)
    {
        if ( m_CharacterImage != null )
        {
            m_CharacterImage.sprite = imageName;
            // The material is applied together with the sprite, so both change only when the image
            // is assigned.
            m_CharacterImage.material = characterMaterial;
        }

        if (m_CharacterName != null)
        {
            m_CharacterName.LocalizedString = PetsLocalization.CreateLocString("strings", characterNameKey);
        }

        if (m_CharacterDescription != null)
        {
            m_CharacterDescription.LocalizedString = PetsLocalization.CreateLocString("strings", charDescKey);
        }

    }
}
