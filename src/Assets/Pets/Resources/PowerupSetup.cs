using UnityEngine;

/// <summary>
/// Sets a powerup up on the board when the player uses it on a spot: each kind of powerup (PowerupSetupSpawnPiece, ...)
/// says what it puts there.
/// </summary>
public abstract class PowerupSetup
{
	protected PowerupSetup()
	{
	}

	public abstract void DoSetup(PowerupInventoryItem pPowerupInventory, BoardSpot pBoardSpot, Transform tTargetTransform, Puzzle pPuzzle);
}
