/// <summary>
/// Where in the game an interstitial ad is asked for (zAdManager.LoadInterstitialAd); its name is logged with the ad.
/// </summary>
public enum InterstitialAdLocation
{
	APP_LOAD,
	ROUND_WIN,
	ROUND_LOSE,
	OUT_OF_ENERGY,
	TRANSACTIONS_DIALOG,
	MESSAGE_CENTER_DIALOG,
	GAME_SETTINGS_DIALOG,
	POST_REQUEST_SEND
}
