/// <summary>
/// When a special piece goes off after a hit (PuzzleLevelGameRes special piece logic): at once (instant), after
/// the move settles (post), or after the move settles while letting the hit pass through it (postPassThru).
/// </summary>
public enum eTriggerType
{
	instant,
	post,
	postPassThru
}
