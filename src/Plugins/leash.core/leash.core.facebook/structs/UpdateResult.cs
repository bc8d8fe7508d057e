namespace leash.core.facebook
{
	/// <summary>
	/// Describes the result of an update.
	/// </summary>
	public struct UpdateResult
	{
		/// <summary>
		/// Whether or not the update was successful.
		/// </summary>
		public readonly bool 	Success;
		
		/// <summary>
		/// The facebook manager.
		/// </summary>
		public readonly IFacebookManager 	Manager;

		/// <summary>
		/// Stores the outcome as given; a default instance reads as unsuccessful with a null
		/// manager.
		/// </summary>
		public UpdateResult(bool success, IFacebookManager manager)
		{
			Success 	= success;
			Manager 	= manager;
		}
	}
}
