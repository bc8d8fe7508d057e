/// <summary>
/// What a viper does between the player's moves (ViperMoveOperation): move its head on, grow a segment (ViperData.m_GrowOnMiss),
/// shrink a segment or flee when it is hit (ViperHitBehavior).
/// </summary>
public enum ViperMoveTypes
{
	Move,
	Grow,
	Shrink,
	Flee,
}
