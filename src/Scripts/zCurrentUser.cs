/*
 * Holds the current player's state and saves it: a protobuf PlayerStateDTO kept on disk, plus
 * key-value settings that are read and written per UserDataStore. Callers request a save through
 * save(), which only records the request and merges its storage flags. The Update tick, registered
 * in InitOnStart, turns a pending request into one DoSave, which writes the local file and also
 * pushes to the server when the flags include the server and a session exists. When authentication
 * succeeds, the server game state is loaded and either merged into the local state or replaces it.
 * Debug-menu handlers reset, reload or resend that state.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Parse;
using ProtoBuf;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.usermanager;
using leash.game.progress;
using leash.core.cards;
using leash.core.events;
using leash.core.zLocalization;
using leash.core.config;
using leash.socialservices;
using leash.social;

using com.ea.pets.model;
using com.ea.pets.model.Extensions;

////////////////////////////////////////////////
//	State governing the current user.
//	Also will contain methods to change
//	the state and to save.
public class zCurrentUser: zUser, leash.game.usermanager.ICurrentUser
{
	public zUser AsZUser { get { return this; } }

	/// <summary>
	/// Returns null when no IUserManager is registered; otherwise returns the manager's current
	/// user, which need not be this object.
	/// </summary>
	public static ICurrentUser instance
	{
		get 
		{
			IUserManager userManager = SubsystemContainerSingleton<GameSystems>.Get<IUserManager>();
			if(userManager != null)
			{
				return userManager.currentUser;
			}
			else
			{
				return null;
			}
		}
	}
	public static string s_FacebookLoginLocation { get; set; }

	public leash.core.user.OneTimeRewardController FacebookLoginRewardController { get; private set; }

	const string kPlayerStateFileName = "playerstatedto.dat";	//same as playerstate.dat, but this is ProtoBuf serialized

	public const string kSignInCoinRewardName = "IncentivizedLoginCoinReward";
	public const string kSignInPowerUpRewardName = "IncentivizedLoginPowerUpReward";
	public const string kSignInLivesRewardName = "IncentivizedLoginLivesReward";
	public const string kSignInRewardCoins = "MapRewardCoin20";

	private static leash.core.logging.LogEmitter s_LogEmitter = new leash.core.logging.LogEmitter(LogGroups.Service, "zCurrentUser");

	private static LogEmitter Log
	{
		get { return s_LogEmitter; }
	}

	#region Parse Payload building
	/// <summary>
	/// ms_oPrevLastTime keeps one earlier value, so RestorePrevLastSaveTime can undo exactly one
	/// ResetLastSavedTime call; a second restore gives the same value again.
	/// </summary>
	private static System.DateTime ms_oLastSavedTime = System.DateTime.MinValue;
	private static System.DateTime ms_oPrevLastTime = System.DateTime.MinValue;

	public static void ResetLastSavedTime()
	{
		ms_oPrevLastTime = ms_oLastSavedTime;
		ms_oLastSavedTime = leash.core.time.AppTime.Now;
	}

	public static void RestorePrevLastSaveTime()
	{
		ms_oLastSavedTime = ms_oPrevLastTime;
	}
	#endregion
	
	public static bool IgnoreTimeBetweenSaves { get; set; }
	public static float MinWaitTimeBetweenSaves { get; private set; }

	public static void SetIgnoresTimeBetweenSaves()
	{
		IgnoreTimeBetweenSaves = true;
	}
	public static bool GetIgnoresTimeBetweenSaves()
	{
		return IgnoreTimeBetweenSaves;
	}

	/// <summary>
	/// These fields hold one pending save request: the flags merged from every save() call since
	/// the last DoSave, and the save point ID passed most recently.
	/// </summary>
	bool m_SaveRequested;
	UserDataStore m_StorageTypeRequested;
	string m_SavePointId;
	
	bool m_SaveInProgress;
	
	public static FacebookService s_FacebookService;
	
	/// <summary>
	/// The user ID whose game state was last requested; OnLoadGameState compares the session's ID
	/// against it to choose between merging and replacing.
	/// </summary>
	private string m_LastLoadedUserID = null;

	public string LastPlayerStateHash { get; set; }

	public zCurrentUser( string sLocalID ) : base(sLocalID, "zCurrentUser")       //Local storage ID
	{
		// The static FacebookService is assigned again each time a zCurrentUser is constructed,
		// and Shutdown acts on whichever instance was assigned last.
		s_FacebookService = new FacebookService(SubsystemContainerSingleton<GameSystems>.Get<leash.core.facebook.IFacebookManager>());
		FacebookLoginRewardController = new leash.core.user.OneTimeRewardController("CollectedFacebookConnectReward");

		// We'll establish this on user login
		m_ParseUserLogin = null;
		// Reads the saved local state during construction, so m_PlayerState may already be filled
		// before any login.
		LoadLocalPlayerState();
	}

	public static void Shutdown()
	{
		s_FacebookService.Shutdown();
	}

	public bool isLoggedIn()
	{
		return Authentication.Session != null;
	}
	
	private bool m_bConnected = false;
	public bool isConnected
	{
		get
		{
			return m_bConnected;
		}
		private set
		{
			// The event is raised only when the value changes, so calling resetConnectionFlag
			// again with the same reachability stays silent.
			if(value != m_bConnected)
			{
				m_bConnected = value;
				ZEventSystem.Raise(new ConnectionStatusEvent(value));
			}
		}
	}
	
	public void Update()
	{
		//if we need to save
		if( m_SaveRequested && !m_SaveInProgress )
		{
			DoSave(m_StorageTypeRequested);
			m_SaveRequested = false;
			// Clearing the flags lets the next save() start a fresh OR instead of reusing the last
			// storage targets.
			m_StorageTypeRequested = 0;
		}
	}

	#region Save-Load
	private static com.ea.pets.model.Serializer s_Serializer = new com.ea.pets.model.Serializer();
	
	public void LoadLocalPlayerState()
	{
		try
		{
			string playerStatePath = System.IO.Path.Combine(Samite.PersistentDataPath, kPlayerStateFileName);
			// The persistent data path is tried first and the Android external files directory
			// second; if the file is in neither, FileMode.Open throws and the empty catch leaves
			// m_PlayerState unchanged.
			if (System.IO.File.Exists(playerStatePath))
			{
				LoadInternal(playerStatePath);
			}
			else
			{
				Log.Info("LoadLocalPlayerState", "Trying to load from old path.");
				LoadInternal(System.IO.Path.Combine(AndroidHttpDownloader.ExternalFilesDir, kPlayerStateFileName));
			}
		}
		catch (System.Exception)
		{
		}
	}
	
	private void LoadInternal (string playerStatePath)
	{
		using (System.IO.FileStream fs = new System.IO.FileStream(playerStatePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
		{
			var obj = s_Serializer.Deserialize(fs, null, typeof(com.ea.pets.model.proto.PlayerStateDTO));
			// A null deserialization result keeps the current state; otherwise the player prefs
			// are rebuilt from the loaded DTO.
			if (obj != null)
			{
				m_PlayerState = (com.ea.pets.model.proto.PlayerStateDTO)obj;
				WelmeRa.PlayerPrefs.Instance.LoadPlayerPrefs(m_PlayerState);
			}
		}
	}
	
	public void SaveLocalPlayerState()
	{
		try
		{
			// The prefs are copied into ExtendedPlayerState before writing, so the file holds both
			// parts; any exception, including one from a null m_PlayerState, is swallowed.
			m_PlayerState.ExtendedPlayerState = WelmeRa.PlayerPrefs.Instance.GetPlayerPrefs(null);
			using (FileStream fs = new FileStream(System.IO.Path.Combine(Samite.PersistentDataPath, kPlayerStateFileName), FileMode.OpenOrCreate, FileAccess.Write))
			{
				// OpenOrCreate does not truncate, so without SetLength(0) a shorter serialization
				// would leave stray bytes from an older, longer file.
				fs.SetLength(0);
				s_Serializer.Serialize(fs, m_PlayerState);
			}
		}
		catch (System.Exception)
		{
		}
	}
	#endregion

	public void resetConnectionFlag()
	{
		isConnected = Application.internetReachability != NetworkReachability.NotReachable;
	}

	private void OnAuthenticationSuccess(AuthenticationSuccessEvent authenticationEvent)
	{
		string newUserID = Authentication.Session.UserID;
		Singleton<LogManager>.Instance.SetUserId(newUserID);
		// m_LastLoadedUserID is set only after the load is requested; OnLoadGameState then merges
		// only if the session's user ID still equals it.
		UserGamestate.LoadGamestate(OnLoadGameState);
		m_LastLoadedUserID = newUserID;
	}
	
	private void OnLoadGameState(com.ea.pets.model.proto.PlayerStateDTO playerState)
	{
		bool merge = (Authentication.Session.UserID == m_LastLoadedUserID);
		LoadGameStateCB(playerState, merge);
		
		// Count how often we start, independent from the successful login.
		int nNumGameSessions = getInt("NumGameSessions", 0, UserDataStore.LocalAndServer );
		setInt("NumGameSessions", ++nNumGameSessions, UserDataStore.LocalAndServer);
		// to activate the above change, we need to save also.
		save(UserDataStore.Server, "Loaded Gamestate");				
	}

	public void InitOnStart()
	{
		// The existing comment on this line marks the login as conditional; the following steps
		// run without waiting for it.
		CParseWrapper.QueueOperationIfNecessary(CParseWrapper.EOperation.Login);		//only if not already logged in
		
		resetConnectionFlag();

		setBool("HasAppInstalled", true, UserDataStore.LocalAndServer);

		// Create a unique ID:
		string sSynergyID = getString( "SynergyID", string.Empty, UserDataStore.LocalAndServer );
		// The synergy ID is written only once; a stored non-empty value is never replaced by
		// zApplication.synergyID.
		if (sSynergyID == string.Empty)
		{
			sSynergyID = zApplication.synergyID;
			setString( "SynergyID", sSynergyID, UserDataStore.LocalAndServer );
		}

		if (TestSetup.Get != null && TestSetup.Get.m_VerboseUserDebug)
		{
		}
		
		// Registering the tick is what lets save() requests run at all; until InitOnStart has run,
		// requests are only recorded.
		ZProcessor.Register(this.Update);

		InitUserDebugMenu();
	}
	
	public void AddAuthenticationSuccessListener()
	{
		ZEventSystem.AddListener<AuthenticationSuccessEvent>(OnAuthenticationSuccess);
	}

	#region Debug menu handlers
	private void OnClearOfflineSaveData(int dummy)
	{
		FileUtils.ClearFolder(Samite.PersistentDataPath);
		quitApp();
	}

	private void ClearProgress(int dummy)
	{
		// Each reset goes through the static instance rather than this object, so it affects
		// whichever user the manager currently holds.
		instance.setBool("HasSeenFetchFTUE", false, UserDataStore.LocalAndServer);
		instance.setBool("HasSeenRubberBandFTUE", false, UserDataStore.LocalAndServer);
		instance.setBool("LastLevelPreGamePowerupFTUESeen", false, UserDataStore.LocalAndServer);
		instance.setBool("HasSeenLevel1FTUE", false, UserDataStore.LocalAndServer);
		instance.setBool("HasSeenMapRewardsFTUE", false, UserDataStore.LocalAndServer);
		instance.setBool("HasSeenBuyMovesFTUE", false, UserDataStore.LocalAndServer);
		instance.setListString("CollectedMapRewards", new List<string>(), UserDataStore.LocalAndServer);
		
		leash.game.progress.IPlayerLives playerLives = SubsystemContainerSingleton<GameSystems>.Get<leash.game.progress.IPlayerLives>();
		if(playerLives != null)
		{
			playerLives.SetMaxed();
		}
		
		IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
		playerProgress.ClearPersistentData();

		// Force immediate save to server
		//
		save(UserDataStore.LocalAndServer, "DEBUG - Clear Progress");
		CParseWrapper.QueueOperationIfNecessary(CParseWrapper.EOperation.SaveData, new CParseSaveDontMerge());

		UserGamestate.ResetGameState();
		quitApp();
	}

	private void clearDirectory(string path)
	{
        Directory.Delete(path, true);
	}
	
	private void quitApp()
	{
		Application.Quit();
	}
	#endregion

	#region Save Thread
	public void save(UserDataStore eStorage, string savePointID)
	{
		m_SaveRequested = true;
		m_SavePointId = savePointID;
		// The flags are combined with OR, so a Local request followed by a Server request becomes
		// one DoSave that covers both.
		m_StorageTypeRequested |= eStorage;
	}

	/// <summary>
	/// Counts completed levels (Scores and Stars both above 0) in each chapter up to the first
	/// incomplete one, then goes on with the next chapter. Example: chapter one is complete,
	/// complete, incomplete, and chapter two is complete, so the index goes -1→0→1→2; zero or one
	/// completed level both store 0 because of the Max.
	/// </summary>
	private void DetermineLastCompletedLevelIndex()
	{
		if (m_PlayerState != null)
		{
			int index = -1;
			if (m_PlayerState.PlayerProgress != null)
			{
				for (int i = 0; i < m_PlayerState.PlayerProgress.Chapters.Count; i++)
				{
					var chapter = m_PlayerState.PlayerProgress.Chapters[i];
					for (int j = 0; j < chapter.Levels.Count; j++)
					{
						var level = chapter.Levels[j];
						if (level.Scores > 0 && level.Stars > 0)
						{
							index++;
						}
						else
						{
							break;
						}
					}
				}
			}
			m_PlayerState.LastCompletedLevelIndex = Mathf.Max(0, index);
		}
	}

	private void DoSave(UserDataStore eStorage)
	{	
		// The local write starts as a coroutine and is not awaited; the server push below starts
		// in the same call.
		ZProcessor.Instance.StartCoroutine( SaveInternal(eStorage) );	// the game state (its preferences too) first, then its post
		if( eStorage.IsServer() )
		{
			if( isLoggedIn() )
			{
				// Uses the save point ID from the latest save() call, because earlier IDs are
				// overwritten while requests are merged.
				CParseWrapper.SaveToGae(m_SavePointId);
			}
			else
			{
				Log.Info("save", "Cannot save to server because user is not logged in yet.");
			}
		}
	}
	
	IEnumerator SaveInternal( UserDataStore eStorage )
	{
		try
		{
			// update the game state first
			SaveLocalPlayerState();
			// The DTO file is written before ZUserKeys is saved, so settings folded into the DTO
			// come from the same moment.
			ZUserKeys.Save();
			
			// wait a frame
			yield return ZProcessor.Instance.StartCoroutine(leash.core.zMisc.NextFrame());
		}
		finally
		{
			// Because this runs in a finally block, the flag is cleared and SaveCompletedEvent is
			// raised even when a step throws or the coroutine is stopped early; otherwise this
			// happens one frame after the writes.
			m_SaveInProgress = false;
			ZEventSystem.Raise(new SaveCompletedEvent());
		}
	}
	#endregion

	//If not logged in to cloud storage, transfer local data
	public void mergeOfflineToParseUserData(bool bFirstLogin)
	{
		// With no merge callback registered, local keys are copied to the server only on a first
		// login; otherwise nothing is transferred.
		CParseWrapper.mergeToParseUserDataOnLogin pCallback = CParseWrapper.GetMergeToParseUserDataOnLoginCallback();
		
		if(pCallback != null)
		{
			pCallback(bFirstLogin, this, m_ParseUserLogin );
		}
		else
		{
			// WHen called from zExtInventory (on buy an XC item)
			// We should have a callback, except when we are not logged in already...
			if(bFirstLogin)
				transferData(ZUserKeys.GetHashtable());
		}
	}
	
	public void LoginComplete(bool bFirstLogin )
	{
		// The flag is written and saved once; later logins skip the save.
		if(!ZUserKeys.GetBool("HasLoggedInAtLeastOnce", false))
		{
			ZUserKeys.SetBool("HasLoggedInAtLeastOnce", true);
			ZUserKeys.Save();
		}
		
		// The Parse user is stored before the merges, because mergeOfflineToParseUserData passes
		// it to the callback.
		m_ParseUserLogin = ZParseUser.CurrentUser;

		CParseWrapper.MergeServerToLocal(false);

		// setup the time between saves
		MinWaitTimeBetweenSaves = Config.getValue<float>("ConfigMinTimeBetweenParseCloudSaves", 10);
	
		mergeOfflineToParseUserData(bFirstLogin);
		
		if (TestSetup.Get != null && TestSetup.Get.m_VerboseUserDebug)
		{
		}
		
		// The round-trip "o" format keeps the full date and time when the value is read back.
		ZUserKeys.SetDate("LastUserLoginDate", leash.core.time.AppTime.Now, "o");
	}
	
	public void LogOutFromParse()
	{
		m_ParseUserLogin = null;				
		ZParseUser.CurrentUser = null;
		ZParseUser.LogOut();
	}

	public bool IsOfAge
	{
		get
		{
			// int.MinValue means no age was entered, so every comparison below returns false for
			// such a user.
			int age = this.getInt("COPPAAge", int.MinValue, UserDataStore.LocalAndServer);

			string countryCode = RenrobexPlugin.Instance.GetCountryCode();
			if (countryCode != null)
			{
				// The table is built lazily on the first query in which a country code is
				// available, then reused.
				if (s_COPPAAgeLimit == null)
				{
					s_COPPAAgeLimit = new Dictionary<string, int>(17)
					{
						{ "US", 0 },
						{ "JP", 0 },
						{ "RU", 1 },
						{ "ES", 1 },
						{ "FI", 2 },
						{ "NO", 2 },
						{ "BE", 3 },
						{ "CN", 3 },
						{ "DK", 3 },
						{ "HU", 3 },
						{ "IE", 3 },
						{ "IT", 3 },
						{ "PL", 3 },
						{ "SE", 3 },
						{ "NL", 3 },
						{ "PT", 4 },
						{ "KR", 4 },
					};
				}

				int ageGroup;
				// Example: "FI" maps to group 2, so age 14 gives false and 15 gives true; a code
				// that is not in the table falls through to the 13 check below.
				if (s_COPPAAgeLimit.TryGetValue(countryCode, out ageGroup))
				{
					switch (ageGroup)
					{
						// United States, Japan
						case 0:
							return age >= 13;

						// Russia, Espana
						case 1:
							return age >= 14;

						// Finland, Norway
						case 2:
							return age >= 15;

						// Belgium, China, Denmark, Hungary, Ireland, Italy, Poland, Sweden, Netherlands
						case 3:
							return age >= 16;

						// Portugal, Korea
						case 4:
							return age >= 18;
					}
				}
			}

			// If we can't determine your country, use the lowest age limit.
			return age >= 13;
		}
	}

	public bool HasEnteredAge
	{
		// The same int.MinValue sentinel as in IsOfAge marks that no age has been stored.
		get { return this.getInt("COPPAAge", int.MinValue, UserDataStore.LocalAndServer) != int.MinValue; }
	}

	// lazy initialized
	static Dictionary<string, int> s_COPPAAgeLimit;

	#region Facebook Debug Menu
	public void FacebookInitDebugMenu()
	{
		DebugMenu.AddAction("Facebook/SyncUserToParse", OnSyncUserToParse);
		DebugMenu.AddBool("Facebook/IgnoreLastRetrievedAppRequestData", false);
	}
	#endregion
	
	private void InitUserDebugMenu()
	{
		leash.core.inbox.InboxDebugMenu.InitInboxDebug();

		AuthenticationDebug.InitDebugMenu();
		
		string userId = string.Empty;
		if(Authentication.Session != null)
		{
			userId = Authentication.Session.UserID;
		}
		
		// The label shows the session's user ID as it was when the menu was built, with no action
		// attached; with no session the label ends in an empty ID.
		DebugMenu.AddAction("Server/"+userId, null);
		
		DebugMenu.AddAction("Server/Override UserId", OnOverrideUserId);
		
		DebugMenu.AddAction("ClearOfflineSaveData", OnClearOfflineSaveData);
		DebugMenu.AddAction("ClearProgress", ClearProgress);
		
		DebugMenu.AddAction("Server/Get Proto PlayerState", DebugGetProtoPlayerState);
		DebugMenu.AddAction("Server/Save Proto PlayerState", DebugSaveProtoPlayerState);
		DebugMenu.AddAction("Server/Fetch Remote Config", DebugFetchRemoteConfig);
		DebugMenu.AddAction("Server/Reset Social Progress", ResetSocialProgress);
		DebugMenu.AddAction("Server/Unlink Facebook Identity", UnlinkFacebookIdentity);
		DebugMenu.AddAction("Server/Unlink GooglePlay Identity",UnlinkGooglePlayIdentity);
		DebugMenu.AddAction("Server/Unlink GameCenter Identity", UnlinkGameCenterIdentity);
	}
	
	private void UnlinkFacebookIdentity(int newValue)
	{
		Singleton<UnlinkSocialAccount>.Instance.Unlink(IdentityType.facebook);
	}
	
	private void UnlinkGooglePlayIdentity(int newValue)
	{
		Singleton<UnlinkSocialAccount>.Instance.Unlink(IdentityType.googleplay);
	}
	
	private void UnlinkGameCenterIdentity(int newValue)
	{
		Singleton<UnlinkSocialAccount>.Instance.Unlink(IdentityType.gamecenter);
	}
	
	private void DebugFetchRemoteConfig(int newValue)
	{
		Singleton<GAEAppConfigService>.Instance.LoadFromServer();
	}
	
	private void DebugGetProtoPlayerState(int dummy)
	{
		// A debug reload replaces the local state instead of merging it.
		UserGamestate.LoadGamestate(
			(com.ea.pets.model.proto.PlayerStateDTO gs) => { LoadGameStateCB(gs, false); }
		);
	}

	private void LoadGameStateCB(com.ea.pets.model.proto.PlayerStateDTO playerState, bool shouldMerge)
	{
		if(playerState == null)
		{
			Log.Warning("LoadGamestateCB", "PlayerStateDTO is NULL, will not load gamestate");
			return;
		}

		// With merge on, MergeUserGameState combines the current and the incoming state; otherwise
		// the incoming DTO fully replaces the current one.
		if (shouldMerge)
		{
			m_PlayerState = MergeUserGameState.MergeAB(m_PlayerState, playerState);
		}
		else
		{
			m_PlayerState = playerState;
		}

		// Prefs are reloaded from the resulting state before UserLoaded is raised, so listeners
		// see a consistent state.
		WelmeRa.PlayerPrefs.Instance.LoadPlayerPrefs(m_PlayerState);
		ZEventSystem.Raise(new UserLoaded());
	}
	
	private void DebugSaveProtoPlayerState(int dummy)
	{
		UserGamestate.SaveGamestate(m_PlayerState, DebugSaveGameStateCB, LastPlayerStateHash, "DEBUG - Save Game State");
	}
	
	private void DebugSaveGameStateCB(com.ea.pets.model.proto.SetPlayerStateResponse serverResponse)
	{
		// A null response is ignored; each response with a failed checksum sends the same state
		// again, with the current LastPlayerStateHash, so the retries continue for as long as the
		// server keeps rejecting it.
		if(serverResponse != null && !serverResponse.ChecksumOK)
		{
			// State checksum is incorrect. We must reload the state and save again.
			DebugSaveProtoPlayerState(0);
		}
	}
	
	private void ResetSocialProgress(int n)
	{
		IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
		// Same server reset as ClearProgress, but the FTUE flags and lives are kept and the app
		// keeps running.
		playerProgress.ClearPersistentData();
		// Force immediate save to server
		//
		save(UserDataStore.LocalAndServer, "DEBUG - Reset Social Progress");
		CParseWrapper.QueueOperationIfNecessary(CParseWrapper.EOperation.SaveData, new CParseSaveDontMerge());
		UserGamestate.ResetGameState();
	}
		
	private void OnOverrideUserId(int dummy)
	{
		// Opens an external documentation page in the browser; the user ID is not changed here.
		Application.OpenURL("https://cdn.example/pets-dev/metadata/docs.html");
	}
	
	private void OnSyncUserToParse(int dummy)
	{
		// Saves through the manager's current user, which may not be this object.
		instance.save(UserDataStore.LocalAndServer, "DEBUG - Sync user to parse (Legacy Renrobex)");
	}
}
