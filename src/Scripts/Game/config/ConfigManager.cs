using leash.core.config.model;

namespace leash.core.config
{
	/// <summary>
	/// The debug flags that the loaded app config sets.
	/// </summary>
	public class ConfigManager : Singleton<ConfigManager>
	{
		public bool HasFlag( leash.core.debug.DebugFlags flag )
		{
			RemoteAppConfigDTO appConfig = GAEAppConfigService.Instance.Model;
			if ( appConfig == null || appConfig.remoteConfigSettings == null || appConfig.remoteConfigSettings.debugFlags == null )
			{
				return false;
			}

			leash.core.config.model.DebugFlags flags = appConfig.remoteConfigSettings.debugFlags;
			switch ( flag )
			{
				case leash.core.debug.DebugFlags.DisplayAsserts:
					return flags.displayAsserts;
				case leash.core.debug.DebugFlags.SkipConfig:
					return flags.skipConfig;
				case leash.core.debug.DebugFlags.SkipAgeGate:
					return flags.skipAgeGate;
				case leash.core.debug.DebugFlags.SkipTutorial:
					return flags.skipTutorial;
				default:
					return false;
			}
		}
	}
}
