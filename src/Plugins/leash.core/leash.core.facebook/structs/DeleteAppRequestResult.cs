using System;

namespace leash.core.facebook
{
	/// <summary>
	/// Describes a request to delete an app request from the server.
	/// </summary>
	public struct DeleteAppRequestResult
	{
		/// <summary>
		/// Whether or not the deletion was successful.
		/// </summary>
		public readonly Boolean 	Successful;

		/// <summary>
		/// The Facebook manager.
		/// </summary>
		public readonly IFacebookManager 	Manager;

		/// <summary>
		/// Stores both values as given without checks, so manager may be null.
		/// </summary>
		public DeleteAppRequestResult(Boolean success, IFacebookManager manager)
		{
			Successful 	= success;
			Manager 	= manager;
		}
	}
}
