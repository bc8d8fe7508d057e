/*
 * Fills a dialog with a pet sprite and a description localized by the given key from the strings
 * table, skipping whichever of the two fields is unassigned.
 */
using leash.game.ui;
using UnityEngine;
using leash.core.localization.ui;
using leash.game.localization;

public class UIUpcomingPetPopup : UILeashDialog
{
    public TMPro_LocalizedLabel m_Description;
    public UnityEngine.UI.Image m_PetImage;

    public void Init(Sprite petSprite, string descriptionKey)
    {
        if (m_PetImage != null)
        {
            m_PetImage.sprite = petSprite;
        }

        if (m_Description != null)
        {
            m_Description.LocalizedString = PetsLocalization.CreateLocString("strings", descriptionKey);
        }
    }
}
