using System;
using leash.core.subsystems;

namespace leash.core.config
{
	/// <summary>
	/// The game config: the built-in values with the app config's overrides.
	/// </summary>
	public interface IGameConfigManager : ISubsystem
	{
		Boolean ConfigLoaded { get; }

		T GetValue<T>( String key, T defaultValue );

		String GetString( String key, String defaultValue = "" );

		/// <summary>
		/// Calls back each time a config is loaded, and at once if one has been.
		/// </summary>
		void OnConfigLoaded( Action callback );
	}
}
