/*
 * Fills the powerup-select FTUE label with the localized unlock description, leaving the label
 * unchanged when the item is null or has no description key.
 */
using UnityEngine;
using leash.core.localization;
using leash.game.localization;
using leash.game;
using leash.core.localization.ui;

public class UIPowerupSelectFTUE : MonoBehaviour
{
	public TMPro_LocalizedLabel m_Label;

	public void SetPowerup( PowerupInventoryItem inv )
	{
		if( inv == null )
		{
			return;
		}

        string referenceKey = inv.getPowerup.m_UnlockDesc;
        if (!string.IsNullOrEmpty(referenceKey))
        {
            UIGlobal.setLabelTextSafe(m_Label, PetsLocalization.Get("strings", referenceKey));
        }
    }
}
