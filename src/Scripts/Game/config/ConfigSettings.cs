using System;
using System.IO;
using leash.core.logging;
using UnityEngine;

namespace leash.core.config
{
	/// <summary>
	/// The app's settings: server environment and host, config version, DLC location, logging flags, app name,
	/// inactivity limit and ad keys. Each starts at the code's own default and can be set; Save keeps the
	/// ones that the app config updates (host, DLC bundle version, logging flags, inactivity limit) for the next start.
	/// </summary>
	public static class ConfigSettings
	{
		public const string kDefaultServerEnv = "dev";
		public const string kDefaultConfigVersion = "0.0.1";
		public const string kDefaultDLCBaseUrl = "https://assets.example/cdn-pets-dev";
		public const string kDefaultAppName = "Pets";
		public const string kDefaultConfigCdnUrl = "https://assets.example/cdn-pets-dev";
		public const string kDefaultGameServerProtocol = "https";
		public const int kDefaultGameServerPort = 443;
		public const string kDefaultAdminServerUrl = "https://admin-dev.example";
		public const string kDefaultParseServerUrl = "https://api.parse.com/1";
		public const string kDefaultLogglyUriFormat = "http://logs-01.loggly.com/bulk/{0}/tag/{1}";
		public const string kDefaultDDARequestEndpointURL = "https://advice-api.example:443/em/v3/platform/{0}/advice/{1}";
		public const string kDefaultDDOfflineSeedEndpoint = "http://assets.example/prm/em/dxp/pets/{0}/seed.txt";
		public const int kDefaultLoggingFlags = (int)( LogFlags.LogLevelError | LogFlags.LogLevelWarning | LogFlags.LogLevelInfo | LogFlags.LogUsePlatform );

		private const string kConfigFolder = "Config/";
		private const string kSavedKeyPrefix = "ConfigSettings.";
		private const string kGameServerHostKey = kSavedKeyPrefix + "GameServerHost";
		private const string kDLCBundleVersionKey = kSavedKeyPrefix + "DLCBundleVersion";
		private const string kLoggingFlagsKey = kSavedKeyPrefix + "LoggingFlags";
		private const string kAppInactivityLimitKey = kSavedKeyPrefix + "AppInactivityLimit";

		/// <summary>
		/// Raised when the settings have been loaded.
		/// </summary>
		public static event Action Initialized;

		static ConfigSettings()
		{
			ServerEnv = kDefaultServerEnv;
			ConfigVersion = kDefaultConfigVersion;
			DLCBaseUrl = kDefaultDLCBaseUrl;
			ConfigCdnUrl = kDefaultConfigCdnUrl;
			GameServerProtocol = kDefaultGameServerProtocol;
			GameServerPort = kDefaultGameServerPort;
			AdminServerUrl = kDefaultAdminServerUrl;
			ParseServerUrl = kDefaultParseServerUrl;
			LogglyUriFormat = kDefaultLogglyUriFormat;
			DDARequestEndpointURL = kDefaultDDARequestEndpointURL;
			DDOfflineSeedEndpoint = kDefaultDDOfflineSeedEndpoint;
			AppName = kDefaultAppName;
			LoggingFlags = kDefaultLoggingFlags;
			AppInactivityLimit = 0;
			SupersonicAppKey = string.Empty;

			LoadSaved();

			IsInitialized = true;
			Action initialized = Initialized;
			if ( initialized != null )
			{
				initialized();
			}
		}

		public static bool IsInitialized { get; private set; }

		/// <summary>
		/// The server environment ("dev" by default).
		/// </summary>
		public static string ServerEnv { get; set; }

		/// <summary>
		/// The version of the app config to ask for.
		/// </summary>
		public static string ConfigVersion { get; set; }

		/// <summary>
		/// The game server's host; null until the app config names one (the game then builds it from ServerEnv).
		/// </summary>
		public static string GameServerHost { get; set; }

		/// <summary>
		/// Where the app config is served (the config CDN).
		/// </summary>
		public static string ConfigCdnUrl { get; set; }

		/// <summary>
		/// The scheme of the game server's address ("https" by default).
		/// </summary>
		public static string GameServerProtocol { get; set; }

		/// <summary>
		/// The port of the game server's address (443 by default).
		/// </summary>
		public static int GameServerPort { get; set; }

		/// <summary>
		/// The admin server's address.
		/// </summary>
		public static string AdminServerUrl { get; set; }

		/// <summary>
		/// Where the Parse REST API is served (cloud functions and queries).
		/// </summary>
		public static string ParseServerUrl { get; set; }

		/// <summary>
		/// Where the Loggly logger posts its logs ({0} the token, {1} the tag).
		/// </summary>
		public static string LogglyUriFormat { get; set; }

		/// <summary>
		/// Where the difficulty advice is asked for ({0} the platform, {1} the advice type).
		/// </summary>
		public static string DDARequestEndpointURL { get; set; }

		/// <summary>
		/// Where the offline difficulty seed table is served ({0} the platform).
		/// </summary>
		public static string DDOfflineSeedEndpoint { get; set; }

		/// <summary>
		/// Where the DLC asset bundles are served.
		/// </summary>
		public static string DLCBaseUrl { get; set; }

		/// <summary>
		/// The DLC build the app config names; null until it names one.
		/// </summary>
		public static string DLCBundleVersion { get; set; }

		/// <summary>
		/// The LogFlags of the loggers.
		/// </summary>
		public static int LoggingFlags { get; set; }

		public static string AppName { get; set; }

		/// <summary>
		/// Seconds in the background after which the game restarts; 0 for never.
		/// </summary>
		public static int AppInactivityLimit { get; set; }

		public static string SupersonicAppKey { get; set; }

		/// <summary>
		/// Keeps the settings that the app config updates for the next start.
		/// </summary>
		public static void Save()
		{
			SaveString( kGameServerHostKey, GameServerHost );
			SaveString( kDLCBundleVersionKey, DLCBundleVersion );
			PlayerPrefs.SetInt( kLoggingFlagsKey, LoggingFlags );
			PlayerPrefs.SetInt( kAppInactivityLimitKey, AppInactivityLimit );
			PlayerPrefs.Save();
		}

		/// <summary>
		/// The text of a config file that the app ships (in Resources/Config/, named without its extension);
		/// null when there is none.
		/// </summary>
		public static string FileToString( string fileName )
		{
			string path = kConfigFolder + Path.GetFileNameWithoutExtension( fileName );
			TextAsset asset = Resources.Load<TextAsset>( path );
			if ( asset == null )
			{
				return null;
			}
			return asset.text;
		}

		private static void LoadSaved()
		{
			if ( PlayerPrefs.HasKey( kGameServerHostKey ) )
			{
				GameServerHost = PlayerPrefs.GetString( kGameServerHostKey );
			}
			if ( PlayerPrefs.HasKey( kDLCBundleVersionKey ) )
			{
				DLCBundleVersion = PlayerPrefs.GetString( kDLCBundleVersionKey );
			}
			if ( PlayerPrefs.HasKey( kLoggingFlagsKey ) )
			{
				LoggingFlags = PlayerPrefs.GetInt( kLoggingFlagsKey );
			}
			if ( PlayerPrefs.HasKey( kAppInactivityLimitKey ) )
			{
				AppInactivityLimit = PlayerPrefs.GetInt( kAppInactivityLimitKey );
			}
		}

		private static void SaveString( string key, string value )
		{
			if ( string.IsNullOrEmpty( value ) )
			{
				PlayerPrefs.DeleteKey( key );
			}
			else
			{
				PlayerPrefs.SetString( key, value );
			}
		}
	}
}
