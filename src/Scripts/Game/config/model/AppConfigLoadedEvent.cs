using leash.core.config.model;

namespace leash.core.config
{
	/// <summary>
	/// Fired when an app config has been loaded (from the server, the file system or the default).
	/// </summary>
	public class AppConfigLoadedEvent : ZGameEvent
	{
		public AppConfigLoadedEvent( RemoteAppConfigDTO appConfig )
		{
			AppConfig = appConfig;
		}

		public RemoteAppConfigDTO AppConfig { get; private set; }
	}
}
