namespace leash.core.facebook
{
	/// <summary>
	/// Unset is zero, so a default Status reads as an unfinished dialog.
	/// </summary>
	public enum Status
	{
		// Value at startup, indicates that this dialog hasn't finished yet.
		Unset,

		// User clicked a button
		Success,

		// An error happened, no accept/decline was pressed
		Fail,

		// User closed an app invite popup
		Canceled,
	}
}
