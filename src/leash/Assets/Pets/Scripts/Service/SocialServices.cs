/// <summary>
/// The social services a player's account can be linked to (ISocialService.SocialServiceType).
/// </summary>
public enum SocialServices
{
	FACEBOOK,
	GAMECENTER,
	GOOGLEPLAY,
	SYNERGY
}
