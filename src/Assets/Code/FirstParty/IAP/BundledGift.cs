namespace leash.core.iap
{
	public class BundledGift
	{
		public zFriendFlixUser.GiftTypes GiftType { get; set; }

		public int Quantity { get; set; }

		public string SourceID { get; set; }

		/// <summary>
		/// Defaults keep SourceID non-null and Quantity at zero until InAppPurchaseProduct fills
		/// them from config.
		/// </summary>
		public BundledGift()
		{
			this.SourceID = string.Empty;
			this.Quantity = 0;
		}
	}
}
