/// <summary>
/// Holds tuning numbers for one score zone as plain public fields with no logic: score values for
/// clears and hits inside the zone, spawn counts per match shape, a recipe multiplier and a delay
/// between spawns. [System.Serializable] lets Unity store and edit an instance inline wherever a
/// serialized field of this type appears.
/// </summary>
[System.Serializable]
public class PositiveScoreZoneValues
{
	[UnityEngine.Tooltip("Value per tile cleared inside the score zone.")]
	public int IndividualTile;
	[UnityEngine.Tooltip("Value per tile cleared inside the score zone as part of a match3.")]
	public int MatchedTile;
	[UnityEngine.Tooltip("When a combo piece blows up inside the zone, add this value.")]
	public int ComboPieceHit;
	[UnityEngine.Tooltip("When two combo pieces combine within a zone, add this value.")]
	public int SuperComboHit;
	[UnityEngine.Tooltip("When a moving recipe item dies inside the zone, add this value.")]
	public int MovingRecipeItem;
	[UnityEngine.Tooltip("When a frog is killed inside the zone, add this value.")]
	public int Frog;

	/// <summary>
	/// The Match* spawn counts, like the score values above, are 0 unless set in the inspector.
	/// </summary>
	[UnityEngine.Tooltip("Spawn this many Parakeets when we create a Match_4")]
	public int Match4;
	[UnityEngine.Tooltip("Spawn this many Parakeets when we create a Match_T.")]
	public int MatchT;
	[UnityEngine.Tooltip("Spawn this many Parakeets when we create a Match_L.")]
	public int MatchL;
	[UnityEngine.Tooltip("Spawn this many Parakeets when we create a Match_Square.")]
	public int MatchSquare;
	[UnityEngine.Tooltip("Spawn this many Parakeets when we create a Match_Wedge.")]
	public int MatchWedge;
	[UnityEngine.Tooltip("Spawn this many Parakeets when we create a Match_Q.")]
	public int MatchQ;
	[UnityEngine.Tooltip("Spawn this many Parakeets when we create a Match_5.")]
	public int Match5;
	[UnityEngine.Tooltip("Spawn this many Parakeets when we create a Match_5_Plus.")]
	public int Match5Plus;

	[UnityEngine.Tooltip("Recipe Multiplier for tiles within positive score zones [Ignored for Negative Zones]")]
	public int RecipeMultiplier;

	/// <summary>
	/// This is the only field with a non-zero default. A serialized instance keeps whatever value
	/// it saved, so the 1 second applies only to new instances.
	/// </summary>
	[UnityEngine.Tooltip("Time in seconds to pause between each spawn of the additional pieces.")]
	public float RecipeDelay = 1f;
}
