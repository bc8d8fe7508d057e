/*
 * Event holding at most one piece: add keeps the first non-null piece it is given, ignores later
 * ones and returns isSet.
 */
using UnityEngine;

public class PuzzlePiecePostMoveCheckEvent : ZGameEvent
{
	public PuzzlePiece pp { get; private set; }
	public bool isSet { get { return (pp != null); } }
    public bool add (PuzzlePiece ppAdd)
	{
		if (pp == null)
		{
			pp = ppAdd;
		}
		return (pp != null);
	}
}
