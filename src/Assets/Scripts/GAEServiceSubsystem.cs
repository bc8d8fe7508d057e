using System;
using System.Collections;

using com.ea.gsdk;

using leash.core.subsystems;
using leash.core.logging;
using leash.core.config;
using leash.core.config.model;
using leash.core.jobs;
using leash.game;
using leash.game.usermanager;

using UnityEngine;

namespace leash.core.network
{
	/// <summary>
	/// Depends on IUserManager, so the container starts this only after the user manager.
	/// </summary>
	public class GAEService : IGAEServiceSubsystem
	{
        LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Service, "GAEServiceSubsystem");

		const string kServerHostFormat = "server-{0}.example";
        const string kPlayerPrefsVersionKey = "kPlayerPrefsVersionKey";

		public RemoteAppConfigDTO AppConfig { get { return GAEHelper.AppConfig; } }

		public Type[] GetDependencies() { return new System.Type[]{  typeof(IUserManager) }; }

		public IEnumerator Initialize(SubsystemContainer container)
		{
            // Created first so the helper's AppConfigLoadedEvent listener exists before any load
            // below can raise that event.
            GAEHelper.EnsureInstanceCreated();
			
			Job job = new Job();
			job.Coroutine = Startup();
			yield return job;
			
			// Need to wait until config is set (otherwise risk GAE calls failing).
			while (GAEHelper.AppConfig == null)
			{
				yield return null;
			}
		}

		public void Shutdown() {}

		public IEnumerator Startup()
        {
		    Log.Info ("Startup", "HasRemoteConfigBackup: {0} HasRemoteConfigBackup: {1} HasInternet: {2} ", GAEHelper.HasRemoteConfigBackup, GAEHelper.HasRemoteConfigBackup, GAEHelper.HasInternet);

            // Checked before loading. The stored version is written only once a default load
            // completes, so the cache stays "new" until then.
            if (IsNewVersion)
            {
                CleanupLocalDocumentCache();
            }

            // The config, and the fallback host, are set before authentication starts.
            LoadAppConfig();

            s_LogEmitter.Assert(zCurrentUser.instance != null, "Startup", "Unable to register the authentication listener");

			//zCurrentUser is a GSDK3 code (the orbit) thing, MUST listen to these events
            zCurrentUser.instance.AddAuthenticationSuccessListener();
		    // Skipped when already authenticated; the login result is ignored here.
		    Authenticate ();

			yield break;
		}

        private void CleanupLocalDocumentCache()
        {
            // Clear out the game config and server configs, in case they got updated and are now stale
            GAEAppConfigService.Instance.ClearCache();
        }

		#region internal impl.
		
        private void Authenticate()
        {
            if (!Authentication.IsAuthenticated)
            {
                Authentication.LoginUser((b) =>
                {
                }, false);
            }
        }

        private void LoadAppConfig()
        {
          // make recoverable for server outage or come other bad state.
		  // if we don't have an internet, and we have a previously saved appConfig, load that
		  // if we don't have an internet, and we don't have an appConfig, load local appconfig
		  // if we have an internet, prefer the latest data 

			var source = GetAppConfigDataSource();
			
			Log.Info("LoadAppConfig", "Loading AppConfig From Source: {0}", source);

			switch ( source )
			{
				case GAEHelper.Source.DEFAULT:
					// The listener is added before LoadDefault so an event raised during the call
					// is still caught. After a version change this loads defaults first and then
					// the server copy.
					ZEventSystem.AddListener<AppConfigLoadedEvent>(OnAppConfigLoadedEvent);
					GAEAppConfigService.Instance.LoadDefault();
					break;
				case GAEHelper.Source.SERVER:
					GAEAppConfigService.Instance.LoadFromServer(null);
					break;
				case GAEHelper.Source.FILESYSTEM:
					GAEAppConfigService.Instance.LoadFromFilesystem();
					break;
			}

			// Fallback when no host came from config, e.g. env "dev" gives "server-dev.example".
			var host = ConfigSettings.GameServerHost;
			if ( string.IsNullOrEmpty(host) )
			{
				// load it from local, if it doesn't exist from loading
				string serverEnv = ConfigSettings.ServerEnv;
				Log.Assert(!string.IsNullOrEmpty(serverEnv), "LoadAppConfig", "empty server env");
				ConfigSettings.GameServerHost = string.Format( kServerHostFormat, serverEnv );
			}
		}

		private void OnAppConfigLoadedEvent(AppConfigLoadedEvent e)
		{
    		SetNewVersionFlag();
            // Removed after the first event, so the server load it starts does not trigger
            // another.
            ZEventSystem.RemoveListener<AppConfigLoadedEvent>(OnAppConfigLoadedEvent);

    		GAEAppConfigService.Instance.LoadFromServer(null);
		}

        private void SetNewVersionFlag()
        {
            PlayerPrefs.SetString(kPlayerPrefsVersionKey, ConfigSettings.ConfigVersion);
        }

		private GAEHelper.Source GetAppConfigDataSource()
		{
			// UNINITIALIZED is never chosen. DEFAULT is used for a new version, with no internet
			// and no backup, or when a check throws.
			GAEHelper.Source source = GAEHelper.Source.DEFAULT;
			try
			{
				if (IsNewVersion)
				{
					source = GAEHelper.Source.DEFAULT;
				}
				else if (GAEHelper.HasInternet)
				{
					source = GAEHelper.Source.SERVER;
				}
				else if (GAEHelper.HasRemoteConfigBackup)
				{
					source = GAEHelper.Source.FILESYSTEM;
				}
			}
			catch (Exception e)
			{
				Log.Error("GetAppConfigDataSource", "Exception encountered while trying to determine which source to load AppConfig from. {0}", e.Message);
			}

			return source;
		}

        private bool IsNewVersion
        {
            get
            {
                // Defaulting to "-1" makes a fresh install count as a new version, unless
                // ConfigVersion is itself "-1".
                var versionId = PlayerPrefs.GetString(kPlayerPrefsVersionKey, "-1");
                return versionId != ConfigSettings.ConfigVersion;
            }
        }

		#endregion

        #region Internal objects

        private LogEmitter Log { get { return s_LogEmitter; } }

        #endregion
    }
}
