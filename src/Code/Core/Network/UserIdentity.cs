/// <summary>
/// A social account (Facebook, Google Play, Game Center) linked to the player's game server account.
/// </summary>
public class UserIdentity
{
	/// <summary>
	/// The server's id of this link.
	/// </summary>
	public string ID { get; set; }

	/// <summary>
	/// The game server user the account is linked to.
	/// </summary>
	public string UserID { get; set; }

	/// <summary>
	/// The account's id on its social network.
	/// </summary>
	public string ExternalID { get; set; }

	public IdentityType Type { get; set; }
}
