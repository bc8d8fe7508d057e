namespace leash.core.inbox
{
	/// <summary>
	/// Unknown is zero, so a default AccountType is invalid until one is assigned explicitly.
	/// </summary>
	public enum AccountType
	{
		/// <summary>
		/// Represents an invalid AccountType.
		/// </summary>
		Unknown,

		/// <summary>
		/// Generic Leash user id format.
		/// </summary>
		UserId,

		/// <summary>
		/// GameCenter, iOS only.
		/// </summary>
		GameCenter,

		/// <summary>
		/// Required for Facebook as described here:
		/// https://developers.facebook.com/docs/graph-api/reference/v2.2/app/inbox
		/// </summary>
		Facebook,

		/// <summary>
		/// Google Play Access.
		/// </summary>
		GooglePlay,

		/// <summary>
		/// A combination of UserId and a Resource Key.
		/// This is an optional account type that can be used by clients.
		/// </summary>
		UserIdAndResourceKey
	}
}
