using UnityEngine;

/// <summary>
/// The presentation of an in-game powerup while the player picks its target on the board: it starts when the
/// powerup is selected (PowerupActivationStart, and PowerupHammerStart: the board's use flow raises the hammer's
/// presentation events for every in-game powerup, as PowerupHammerCancelSelect and PowerupHammerSmash), builds the powerup's activation
/// screen (its m_PresActivationScreen), shows its cancel button while the player may still cancel, and ends when killed
/// (the powerup is cancelled) or when the powerup's activation finishes (it is used).
/// </summary>
public class PowerupPresentation
{
	public PowerupPresentation(PowerupInventoryItem inv, bool bPregame, Transform tAnchor)
	{
		inventory = inv;
		pregame = bPregame;
		anchor = tAnchor;
		cancelButtonEnabled = true;
		alive = true;

		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupActivationStart, true));
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupHammerStart, true));

		GameObject screen = UIPrefabber.Build(inv.getPowerup.m_PresActivationScreen, (GameObject)null);
		if (screen != null)
		{
			m_Screen = screen.GetComponent<UIPowerupActivationScreen>();
			m_Screen.SetPowerup(inv);
			ZEventSystem.AddListener<PuzzlePresentationEvent>(OnPresentationEvent);
		}
	}

	private void OnPresentationEvent(PuzzlePresentationEvent e)
	{
		if (e.type == PuzzlePresentationEvent.types.PowerupActivationFinish)
		{
			Kill();
		}
	}

	private UIPowerupActivationScreen m_Screen;

	public PowerupInventoryItem inventory { get; private set; }

	public bool pregame { get; private set; }

	public Transform anchor { get; private set; }

	public bool cancelButtonEnabled { get; private set; }

	public bool alive { get; private set; }

	public void CancelButtonEnable(bool bEnable, bool bAnimate)
	{
		cancelButtonEnabled = bEnable;
		if (m_Screen != null)
		{
			UIGlobal.setActiveSafe(m_Screen.m_CancelButton, bEnable);
		}
	}

	public void Kill()
	{
		cancelButtonEnabled = false;
		alive = false;
		ZEventSystem.RemoveListener<PuzzlePresentationEvent>(OnPresentationEvent);
		if (m_Screen != null)
		{
			ZDestroy.Destroy(m_Screen.gameObject);
			m_Screen = null;
		}
	}
}
