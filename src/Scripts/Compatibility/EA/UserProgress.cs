/// <summary>
/// Values of the player's saved progress that the user merge compares against.
/// </summary>
public static class UserProgress
{
	/// <summary>
	/// The SynergyID a player has while no Synergy ID was fetched (zApplication.sEditorSynergyID).
	/// </summary>
	public const string SYNERGY_ID_EDITOR = "Editor";
}
