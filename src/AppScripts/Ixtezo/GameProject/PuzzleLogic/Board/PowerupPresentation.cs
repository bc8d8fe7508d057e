using UnityEngine;

/// <summary>
/// The presentation of an in-game powerup while the player picks its target on the board: it starts when the
/// powerup is selected (PowerupActivationStart, and PowerupHammerStart for a hammer), shows a cancel button
/// while the player may still cancel, and ends when killed (the powerup is cancelled or used).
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
	}

	public PowerupInventoryItem inventory { get; private set; }

	public bool pregame { get; private set; }

	public Transform anchor { get; private set; }

	public bool cancelButtonEnabled { get; private set; }

	public bool alive { get; private set; }

	public void CancelButtonEnable(bool bEnable, bool bAnimate)
	{
		cancelButtonEnabled = bEnable;
	}

	public void Kill()
	{
		cancelButtonEnabled = false;
		alive = false;
	}
}
