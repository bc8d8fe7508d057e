using UnityEngine;

/// <summary>
/// Raised by a BoardSpot when something happens to it or to what sits on it.
/// </summary>
public class BoardSpotEvent : ZGameEvent
{
	public enum eAction
	{
		hit,
		remove,
		CaseHit,
		SpreadFrosting,
		PaintCreated,
		IceBlockHit,
		BlockRemoved,
		BlockerDestroyed,
		EvilWallCreated,
		EvilWallDestroyed
	}

	public BoardSpot boardSpot;
	public GameObject prefab;
	public eAction action;

	public BoardSpotEvent(BoardSpot bs, GameObject pf, eAction eSpotAction)
	{
		boardSpot = bs;
		prefab = pf;
		action = eSpotAction;
	}
}
