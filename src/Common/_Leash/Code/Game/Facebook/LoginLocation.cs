/*
 * Where a Facebook login came from, with Other as the default value 0.
 */
namespace leash.game.facebook
{
	public enum LoginLocation
	{
		Other,
		ConnectPrompt,
		StartScreen,
		Leaderboard,
		MessageCenter,
		SettingsMenu,
		OutOfEnergyDialog,
		FBConnectionError,
	}
}
