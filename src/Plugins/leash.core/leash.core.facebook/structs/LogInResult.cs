namespace leash.core.facebook
{
	/// <summary>
	/// Describes a request to log in, this asynchronous operation is encapsulated within the structure.
	/// </summary>
	public struct LogInResult
	{
		/// <summary>
		/// Indicates success, fail, or cancelled.
		/// </summary>
		public readonly Status			 	Status;

		/// <summary>
		/// An facebook manager.
		/// </summary>
		public readonly IFacebookManager 	Manager;

		/// <summary>
		/// Stores both values as given; a default instance has the default Status and a null
		/// manager.
		/// </summary>
		public LogInResult(Status status, IFacebookManager manager)
		{
			this.Status 	= status;
			this.Manager 	= manager;
		}
	}
}
