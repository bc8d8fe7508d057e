namespace leash.game.localization
{
	/// <summary>
	/// The ids of the string tables that the game looks its texts up in (PetsLocalization.Get, CreateLocString).
	/// </summary>
	public static class LocalizationIDS
	{
		public const string strings = "strings";
	}
}
