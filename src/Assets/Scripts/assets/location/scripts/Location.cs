using leash.game.analytics;

/// <summary>
/// The saga map's record of what the player looks at: a touch on a map character is logged as a click.
/// </summary>
public static class Location
{
	public const string kMapCharacterItem = "MapCharacter";

	public static void PullPlayerAnalyics()
	{
		Analytics.Click( kMapCharacterItem );
	}
}
