using UnityEngine;

public class PuzzlePieceMotionEvent : ZGameEvent
{

	public PuzzlePiece pp { get; private set; }
	public types type { get; private set; }
	public float speed { get; private set; }
	public Vector3 dir { get; private set; }

	public enum types
	{
		stackhit,			// A piece in a stack stopped falling or swaping due to being hit by another stack item

		startMoving,		// was stopped, and started moving
		stopMoving,			// was moving and stopped

		startMovingBS,		// now considered to be moving by the boardspot
		stopMovingBS,		// now considered stop moving by the boardspot

		Falling,			// a piece falls, with its speed and direction (GameAudioScript plays the drop sound)
	}

	public PuzzlePieceMotionEvent ( PuzzlePiece Piece, types t )
	{
		pp = Piece;
		type = t;
	}

	public PuzzlePieceMotionEvent ( PuzzlePiece Piece, types t, float fSpeed, Vector3 vDir ) : this ( Piece, t )
	{
		speed = fSpeed;
		dir = vDir;
	}
}
