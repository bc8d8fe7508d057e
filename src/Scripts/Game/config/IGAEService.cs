using System;

namespace leash.core.network
{
	/// <summary>
	/// A service whose model (a DTO) is loaded from the server, from the copy saved on the device, or from the
	/// default the app ships, and saved back to the device.
	/// </summary>
	public interface IGAEService<DTO>
	{
		DTO Model { get; }

		Boolean HasPersistedStateOnFilesystem { get; }

		void LoadFromServer( String url = null );

		void LoadFromFilesystem();

		void LoadDefault();

		void SaveStateToFilesystem();

		void ClearCache();
	}
}
