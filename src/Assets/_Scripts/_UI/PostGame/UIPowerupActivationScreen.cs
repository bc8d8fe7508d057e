/*
 * Shows the activation prompt for a chosen powerup. SetPowerup turns on only the icon whose id
 * matches the item and picks a description key for the label, and the screen destroys its own
 * GameObject when a PuzzleRoundOverEvent arrives while it is enabled.
 */
using UnityEngine;
using leash.core.subsystems;
using leash.game;
using leash.core.localization;
using leash.game.localization;
using leash.core.localization.ui;

public class UIPowerupActivationScreen : MonoBehaviour
{
	public PowerupIconObject[] m_IconObjects;
	public GameObject m_CancelButton;
	public TMPro_LocalizedLabel m_Label;

	public void SetPowerup( PowerupInventoryItem inv )
	{
		foreach( PowerupIconObject obj in m_IconObjects )
		{
			// Incomplete entries are skipped, so their icons keep whatever active state they
			// already had.
			if(obj == null || string.IsNullOrEmpty(obj.id) || obj.icon == null)
			{
				continue;
			}
			if(obj.id == inv.getID)
			{
				obj.icon.SetActive( true );

                // The label is set only on a match; the friend title maps to the hammer
                // description key, and any other id maps to the row/column clear one.
                switch (obj.id)
                {
                    case "#Powerup_Friend_Title":
                        UIGlobal.setLabelTextSafe(m_Label, "#Powerup_Hammer_Desc");
                        break;
                    case "#Powerup_Row_Column_Clear":
                    default:
                        UIGlobal.setLabelTextSafe(m_Label, "#Powerup_Row_Column_Clear_Desc");
                        break;
                }
			}
			else
			{
				obj.icon.SetActive( false );
			}
		}
	}

	private void OnEnable()
	{
		ZEventSystem.AddListener<PuzzleRoundOverEvent>(OnPuzzleRoundOverEvent);
	}

	private void OnDisable()
	{
		ZEventSystem.RemoveListener<PuzzleRoundOverEvent>(OnPuzzleRoundOverEvent);
	}


	private void OnPuzzleRoundOverEvent( PuzzleRoundOverEvent e)
	{
		// The round is over, so nuke this thing
		ZDestroy.Destroy(this.gameObject);
	}

	[System.Serializable]
	public class PowerupIconObject
	{
		public string id;
		public GameObject icon;
	}
}
