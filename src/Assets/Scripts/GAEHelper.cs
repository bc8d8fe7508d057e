/*
 * Keeps the game-server connection settings in step with the remote app config held by
 * GAEAppConfigService, and reacts to server-side errors and app pause/resume. When an app config
 * arrives, it copies the DLC build id, log flags and host into ConfigSettings, then applies
 * overrides, saves the state to the filesystem and raises an unlock event. Not-found and
 * not-authenticated events show a Quit/Retry dialog once subsystem startup has succeeded; until
 * then they re-check every 5 seconds. The URI base built by CreateUri is cached in m_Uri and
 * cleared whenever a new host is applied, so later URIs use that host.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using leash.core.config;
using leash.core.debug;
using leash.core.jobs;
using leash.core.lifecycle;
using leash.core.logging;
using com.ea.gsdk.core;
using leash.core.subsystems;
using leash.game;
using leash.game.localization;
using leash.game.ui;
using leash.core.config.model;

using ApplicationStartupSystem = leash.game.systems.GameStartup;
using Application = UnityEngine.Application;

namespace leash.core.network
{
	/// <summary>
	/// This class is responsible for maintaining the sever host and port settings, talks to the various endpoints
	/// in the game server and handle initialization. This acts like a service (dependent on userManager to setup)
	/// </summary>
	///
	public class GAEHelper : Singleton<GAEHelper>
	{
		public string AdminUrl { get { return ConfigSettings.AdminServerUrl; } }

		private readonly static LogEmitter m_LogEmitter = new LogEmitter(LogGroups.Service, "GAEHelper");
		static LogEmitter Log { get { return m_LogEmitter; } }

		public enum DialogError
		{
			NOT_FOUND,
			NOT_AUTHORIZED
		}

		public enum Source
		{
			DEFAULT					= 0,
			SERVER					= 1,
			FILESYSTEM				= 2,
			UNINITIALIZED			= 3
		}

		/// <summary>
		/// Each Has* accessor checks for a null model first, but the matching value accessors
		/// (LogFlags, the override dictionaries, GameServerHost, DlcBuildId) dereference Model
		/// directly, so callers must test the Has* form before reading the value.
		/// </summary>
		public static bool HasLogFlags { get { return GAEAppConfigService.Instance.Model != null && GAEAppConfigService.Instance.Model.logLevel > 0; } }
		public static int  LogFlags    { get { return GAEAppConfigService.Instance.Model.logLevel; } }
        public static bool HasGameConfigOverrides { get { return GAEAppConfigService.Instance.Model != null && GAEAppConfigService.Instance.Model.gameConfigOverrides != null && GAEAppConfigService.Instance.Model.gameConfigOverrides.Count > 0; } }
        public static bool HasAppConfigOverrides { get { return GAEAppConfigService.Instance.Model != null && GAEAppConfigService.Instance.Model.appConfigOverrides != null && GAEAppConfigService.Instance.Model.appConfigOverrides.Count > 0; } }
        public static Dictionary<string, object> GameConfigOverrides { get { return GAEAppConfigService.Instance.Model.gameConfigOverrides; } }
        public static Dictionary<string, object> AppConfigOverrides { get { return GAEAppConfigService.Instance.Model.appConfigOverrides; } }
        public static bool HasGameServerHost { get { return GAEAppConfigService.Instance.Model != null && !string.IsNullOrEmpty(GAEAppConfigService.Instance.Model.host); } }
		public static string GameServerHost	{ get { return GAEAppConfigService.Instance.Model.host; } }
		public static bool HasDlcBuildId { get { return GAEAppConfigService.Instance.Model != null && !string.IsNullOrEmpty(GAEAppConfigService.Instance.Model.dlcBuildID); } }
		public static string DlcBuildId { get { return GAEAppConfigService.Instance.Model.dlcBuildID; } }
		/// <summary>
		/// Null until GAEAppConfigService holds a model; GAEService.Initialize polls this to wait
		/// for the config.
		/// </summary>
		public static RemoteAppConfigDTO AppConfig { get { return GAEAppConfigService.Instance.Model; } }

		// Local in-bundle storage of game config's as a first backup
		public byte[] GameData {
			// Loaded from Resources on every access; nothing is cached here.
			get { return Resources.Load<TextAsset>("Config/GameData").bytes; }
		}

		/// <summary>
		/// Reports false on any thread other than the main thread, even when the network is
		/// reachable, because internetReachability is only read on the main thread.
		/// </summary>
		public static bool HasInternet { get { return Samite.IsMainThread() && Application.internetReachability != UnityEngine.NetworkReachability.NotReachable;	} }
		public static bool HasRemoteConfigBackup { get { return GAEAppConfigService.Instance.HasPersistedStateOnFilesystem; } }

		// create URI string for a given endpoint. Endpoints.
		public string CreateUri( string endPointFormat, params object[] endPointArgs )
		{
			if ( string.IsNullOrEmpty(m_Uri) )
			{
			    var host = ConfigSettings.GameServerHost;

				Log.Assert(!string.IsNullOrEmpty(host), "CreateUri", "empty game server host");

				m_Uri = string.Format( "{0}://{1}:{2}", ConfigSettings.GameServerProtocol, host, ConfigSettings.GameServerPort );

				Log.Info("CreateUri", "m_Uri: {0}", m_Uri);
			}

			var u = new StringBuilder( m_Uri );
			u.AppendFormat( endPointFormat, endPointArgs );
			return u.ToString();
		}

		/// <summary>
		/// Returns a new list on each call, so callers may change it without affecting later calls.
		/// </summary>
		public List<string> GetIgnoreKeysForPlayerPrefs()
		{
			var ignoreList = new List<string>();
			ignoreList.Add ( "DDSeedTable"  );
			return ignoreList;
		}

		protected override void InitSingleton()
		{
			base.InitSingleton();
			// These five listeners are the only entry points for the event handlers below, and
			// DestroySingleton removes them all.
			m_EventBank = new ZEventBank(
				ZEventBank.Listener<AppConfigLoadedEvent>(OnAppConfigLoadedEvent),
				ZEventBank.Listener<EntityNotFoundEvent>(OnEntityNotFoundEvent),
				ZEventBank.Listener<UserNotAuthenticatedEvent>(OnUserNotAuthenicatedEvent),
				ZEventBank.Listener<ApplicationStartupSystem.SubsystemInitComplete>(OnSubsystemInitComplete),
				ZEventBank.Listener<LifeCycleChangeEvent>(OnLifeCycleChangeEvent)
			);
		}

		protected override void DestroySingleton()
		{
			base.DestroySingleton();
			m_EventBank.RemoveAll();
		}

		private void OnAppConfigLoadedEvent(AppConfigLoadedEvent e)
		{
			// An event without a config is ignored. The order matters: the values are copied
			// first, the overrides applied next, and only then is the state persisted and levels
			// unlocked.
			if ( null != e.AppConfig )
			{
				UpdateAppConfig();
				UpdateAppConfigOverrides();
				GAEAppConfigService.Instance.SaveStateToFilesystem();
				ZEventSystem.Raise( new leash.game.progress.UnlockLevelsEvent());
			}
		}

		private void OnEntityNotFoundEvent(EntityNotFoundEvent e)
		{
			DialogError type = DialogError.NOT_FOUND;
			// Before startup has succeeded, no dialog is shown; Retry calls this handler again
			// after 5 seconds, which repeats until m_SubsystemsInitialized is true.
			if(m_SubsystemsInitialized)
			{
				ShowUserErrorDialog(type);
			}
			else
			{
				MonoSingleton<ZProcessor>.Instance.StartCoroutine(Retry(type));
			}
		}

		private void OnUserNotAuthenicatedEvent(UserNotAuthenticatedEvent e)
		{
			DialogError type = DialogError.NOT_AUTHORIZED;
			if(m_SubsystemsInitialized)
			{
				ShowUserErrorDialog(type);
			}
			else
			{
				MonoSingleton<ZProcessor>.Instance.StartCoroutine(Retry(type));
			}
		}

		private void OnLifeCycleChangeEvent(LifeCycleChangeEvent e)
		{
			Log.Info("OnLifeCycleChangeEvent", "Life cycle event caught in state {0}", e.SessionState);

			if(e.SessionState == LifeCycleChangeEvent.State.PAUSE)
			{
				m_LastPauseTime = Time.realtimeSinceStartup;
			}
			else if(e.SessionState == LifeCycleChangeEvent.State.RESUME)
			{
				// For example, a pause at 100 s and a resume at 450 s gives 350 > 300, so the
				// config is reloaded from the server. m_LastPauseTime starts at 0, so a resume
				// with no prior pause is measured from startup.
				if(Time.realtimeSinceStartup - m_LastPauseTime  > kPauseTimeThatRequiresAppConfigReload)
				{
					GAEAppConfigService.Instance.LoadFromServer(null);
				}
			}
		}

		#region internal stuff

		private void ShowUserErrorDialog(DialogError error)
		{
			GameObject popup = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>().VisiblePopupManager.CreateAndQueuePopup(UIDialogType.SmallTwoButtonDialog);
			// When the popup manager returns no object, nothing is shown and the error is dropped.
			if(popup != null)
			{
				ScreenDialog dialog = popup.GetComponent<ScreenDialog>();

				string title = "TITLE";
				string text = "TEXT";
				switch(error)
				{
					case DialogError.NOT_FOUND:
						title = PetsLocalization.Get("strings", "#crossEnvTitle");
						text = PetsLocalization.Get("strings", "#crossEnvMessage");
						break;
					case DialogError.NOT_AUTHORIZED:
						title = PetsLocalization.Get("strings", "#concPlayTitle");
						text = PetsLocalization.Get("strings", "#concPlayMessage");
						break;
				}

				// Quit exits the application, and Retry resets the game through the game manager
				// with argument 0.
				ScreenDialog.ButtonOption quit = new ScreenDialog.ButtonOption{ m_ButtonOption = PetsLocalization.Get("strings", "#Quit"), m_Action = OnAccept };
				ScreenDialog.ButtonOption retry = new ScreenDialog.ButtonOption{ m_ButtonOption = PetsLocalization.Get("strings", "#Retry"), m_Action = OnRetry };

				dialog.Init(title, text, new [] {quit, retry});
			}
		}

		/// <summary>
		/// Waits 5 seconds, then re-runs the matching handler with a null event. This is harmless
		/// because neither handler reads its argument, and the handler either shows the dialog or
		/// schedules another Retry.
		/// </summary>
		public System.Collections.IEnumerator Retry(DialogError error)
		{
			yield return new WaitForSeconds(5f);
			
			switch(error)
			{
				case DialogError.NOT_FOUND:
					OnEntityNotFoundEvent(null);
					break;
				case DialogError.NOT_AUTHORIZED:
					OnUserNotAuthenicatedEvent(null);
					break;
			}
		}

		void OnSubsystemInitComplete( ApplicationStartupSystem.SubsystemInitComplete initCompleteEvent )
		{
			// Only a successful result sets the flag, and nothing resets it to false.
			if(initCompleteEvent.Result == InitializeResult.Success)
			{
				m_SubsystemsInitialized = true;
			}
		}

		void OnAccept()
		{
			Application.Quit();
		}

		void OnRetry()
		{
			SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().OnGameReset(0);
		}

		// Synch the local runtime copy of env. vars with loaded app config vars. override defaults as needed
		private void UpdateAppConfig()
		{
			// The SkipConfig debug flag skips every copy, the save and both update events, but
			// SetEnv and the info log below still run.
			if(!ConfigManager.Instance.HasFlag(DebugFlags.SkipConfig))
			{
				if(HasDlcBuildId)
				{
					ConfigSettings.DLCBundleVersion = DlcBuildId;
				}

				if(HasLogFlags)
				{
					// cache so it will be there the next time we want
					// it we need to cache it so the logger can be cached
					// with the right flags several frames from now
					ConfigSettings.LoggingFlags = LogFlags;
					LogManager.SetupFromLogFlags((LogFlags)LogFlags);
				}

				// Clearing m_Uri after the host changes makes the next CreateUri call rebuild its
				// base; otherwise the old host would keep being used.
				if(HasGameServerHost)
				{
					ConfigSettings.GameServerHost = GameServerHost;

					// this is lame, but m_Uri is pretty static. This bears serious devel. thought up stream.
					m_Uri = null;
				}
	
				// The settings are saved before the update events are raised, so listeners read
				// the new ConfigSettings values.
				ConfigSettings.Save();

				ZEventSystem.Raise( new leash.game.progress.AppConfigUpdatedEvent());
				ZEventSystem.Raise( new leash.core.killswitches.KillSwitchesUpdatedEvent());
			}

			LogManager.Instance.SetEnv(ConfigSettings.ServerEnv);

			Log.Info ( "UpdateAppConfig", "env: {0}, version: {1}", ConfigSettings.ServerEnv, ConfigSettings.ConfigVersion);
		}

		// loop over app config overrides from server
		private void UpdateAppConfigOverrides()
		{	
            // Only the key "appInactivityLimit" is recognized and other keys are ignored.
            // Convert.ToInt32 accepts a number or a numeric string, so both 600 and "600" become
            // 600, but a non-numeric string throws.
            if(!ConfigManager.Instance.HasFlag(DebugFlags.SkipGameOverrides))
            {
                if ( HasAppConfigOverrides )
                {
			        Log.Info ( "UpdateAppConfigOverrides", "There are: {0} app config overrides." , AppConfigOverrides.Count);

                    var enumerator = AppConfigOverrides.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        var setting = enumerator.Current;
                        var key = setting.Key;
                        switch (key)
                        {
                            case "appInactivityLimit":
                                ConfigSettings.AppInactivityLimit = Convert.ToInt32(setting.Value);
                                break;
                        }
                    }
                }
            }
		}

		#endregion

		#region private members

        const string kGameServerProtocol = "https";
		const int kGameServerPort = 443;
		const string kAdminServerUrl = "https://admin-dev.example";
		/// <summary>
		/// In seconds of real time, as measured by Time.realtimeSinceStartup, so 300 is five
		/// minutes.
		/// </summary>
		const float kPauseTimeThatRequiresAppConfigReload = 300f; // if the game is paused , bigger than this value, RL will try to get a newer app config

		private string m_Uri;
		private bool m_SubsystemsInitialized = false;
		ZEventBank m_EventBank;
		float m_LastPauseTime = 0;

		#endregion
	}
}

#region server saying "Hold on"

/// <summary>
/// Raised on the main thread by HTTPRequest whenever a response fails; ServerIsReachableEvent is
/// raised for each successful one.
/// </summary>
public class ServerIsUnreachableEvent : ZGameEvent
{
	public ServerIsUnreachableEvent() : base() {}
}

public class ServerIsReachableEvent : ZGameEvent
{
	public ServerIsReachableEvent() : base() {}
}

#endregion
