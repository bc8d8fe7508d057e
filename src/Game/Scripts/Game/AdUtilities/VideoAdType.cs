/// <summary>
/// The reward of a rewarded video ad: a life (Energy), coins, or a tile drop. A button set to EA2 leaves
/// the choice to zAdManager.GetVideoAdRewardType.
/// </summary>
public enum VideoAdType
{
	Energy,
	Coin,
	TileDrop,
	EA2
}
