/*
 * Holds a session's test and debug configuration. While enabled, the component publishes its
 * TestData through the static Get property, and other code reads it through Get, SimSetup,
 * NetSetup and IsSimulating. On enable, command-line switches overwrite fields of that data, and a
 * continuous simulation then picks its first level from the configured range. SimulationSetup
 * carries simulation settings, AI weights and the playlist, and ApplyStartupLevel turns
 * m_StartupPuzzleLevel into unlocked progress and a selected level. Debug menu entries edit the
 * same shared data.
 */
using UnityEngine;
using System.Collections.Generic;
using leash.core;
using leash.core.config;
using leash.core.subsystems;
using leash.game;
using leash.game.ai;
using leash.game.logic.facebook;
using leash.game.progress;

using leash.core.logging;

public class TestSetup : MonoBehaviour
{
	//When in testmode, triggers on various scripts change their defaults.
	static public bool IsSimulating
	{
		// True only while a TestSetup is enabled (so Get is set) and its simulation type is
		// anything but None.
		get 
		{
			return
				( Get              != null
				&& Get.m_SimulationSetup    != null
				&& Get.m_SimulationSetup.m_SimulationType               != SimulationType.None
				);
		}
	}	
	
	public TestData m_TestData;
	/// <summary>
	/// Set in OnEnable and reset to null in OnDisable; SimSetup and NetSetup return null while it
	/// is null.
	/// </summary>
	static public TestData Get { get; private set; }  
	/// <summary>
	/// Lower-case alias that returns the same instance as Get.
	/// </summary>
	static public TestData get { get { return Get; } }
	static public SimulationSetup SimSetup { get { return Get == null ? null : Get.m_SimulationSetup; } }
	static public NetworkSetup NetSetup    { get { return Get == null ? null : Get.m_NetworkSetup;    } }
	public enum SimulationType { None, OneShot, Continuous, CheckinTest, Playlist, NormalPlaythrough }
	;
	
	[System.Serializable]
	public class SimulationSetup
	{
		public SimulationType m_SimulationType = SimulationType.None;
		public bool           m_IsCheckinTest  = false;
		public float   m_SimulationSpeed            = 1.0f;
		/// <summary>
		/// -1 leaves the timeout unset; the check-in setup uses 3, and -simtimeout overrides it.
		/// </summary>
		public int     m_SimTimeOutMinutes          = -1;
		public int     m_SimMatchesPerFrame         = 1000 * 1000;
		/// <summary>
		/// The level range is 1-based and inclusive, and both bounds must differ from -1 for
		/// GetNextSimLevel to step through it.
		/// </summary>
		public int     m_LevelIndexStart            = -1;
		public int     m_LevelIndexEnd              = -1;
		
		public AIWeights CurrentLoadedWeights { get; set; }

		public AIPlaylist CurrentPlaylist { get; set; }
		
		/// <summary>
		/// Steps through the inclusive range m_LevelIndexStart..m_LevelIndexEnd and wraps around.
		/// The first call returns the start and each later call adds one; for example, start 3 and
		/// end 5 yield 3, 4, 5, 3. When either bound is -1, the stored level is returned unchanged,
		/// which is -1 before any stepping.
		/// </summary>
		public int GetNextSimLevel()
		{
			if(m_LevelIndexStart != -1 && m_LevelIndexEnd != -1)
			{
				//levelIndexStart == 0 && levelIndexEnd == 0 is no longer valid.
				StaticLogEmitter.Assert(m_LevelIndexStart != 0 && m_LevelIndexEnd != 0, LogGroups.Util, "TestSetup", "GetNextSimLevel", "Level numbers should be 1-based!");
				m_CurrentSimLevel = (m_CurrentSimLevel != -1) ? m_CurrentSimLevel+1 : m_LevelIndexStart;
				//Loop around to the start when we hit the end.
				if(m_CurrentSimLevel > m_LevelIndexEnd)
				{
					m_CurrentSimLevel = m_LevelIndexStart;
				}
			}
			return m_CurrentSimLevel;
		}


		/// <summary>
		/// Whatever the bank lookup returns is stored. The -ai switch differs: it keeps the old
		/// weights when the lookup gives null.
		/// </summary>
		public void LoadAI(string name)
		{
				CurrentLoadedWeights = ConfigAsset<AIWeightBank>.Instance.GetAIWeights(name);
		}

		/// <summary>
		/// -1 means no level has been picked yet; every GetNextSimLevel call on this setup shares
		/// it.
		/// </summary>
		private int m_CurrentSimLevel = -1;
	};
		
	/// <summary>
	/// Forces a check-in test run: a three-minute timeout, speed 5, 100000 matches per frame and
	/// startup in the puzzle stage. The check-in data is loaded before the manager is asked for the
	/// next level.
	/// </summary>
	void ApplyCheckinTestSetup()
	{
		m_TestData.m_SimulationSetup.m_SimulationType = TestSetup.SimulationType.CheckinTest;
		m_TestData.m_SimulationSetup.m_SimTimeOutMinutes = 3;
		m_TestData.m_SimulationSetup.m_SimulationSpeed = 5.0f;
		m_TestData.m_SimulationSetup.m_SimMatchesPerFrame = 100000;
		m_TestData.m_StartupStageIndex = leash.game.state.eStates.puzzle;
		CheckInTestManager.Instance.LoadCheckinTestData();
		m_TestData.m_StartupPuzzleLevel = CheckInTestManager.Instance.GetNextCheckinTestLevel();
	}
	
	
	void ApplySimulationTestSetup()
	{
		// A result of zero or below, including -1 when no range is set, leaves the startup level
		// untouched.
		int nextSimLevel = m_TestData.m_SimulationSetup.GetNextSimLevel();
		if(nextSimLevel > 0)
		{
			m_TestData.m_StartupPuzzleLevel = nextSimLevel;
		}
	}

	/// <summary>
	/// Copies the current playlist's timeout, speed and unlimited-moves flag into the data, starts
	/// in the puzzle stage at the playlist's level and loads its AI. Reset is called before any
	/// value is read, and CurrentPlaylist must be set.
	/// </summary>
	void ApplyPlaylistSettings()
	{
		SimSetup.CurrentPlaylist.Reset();
		SimSetup.m_SimTimeOutMinutes = SimSetup.CurrentPlaylist.Timeout;
		SimSetup.m_SimulationSpeed = SimSetup.CurrentPlaylist.SimulationSpeed;


		m_TestData.m_UnlimitedMoves = SimSetup.CurrentPlaylist.UnlimitedMoves;
		m_TestData.m_StartupStageIndex = leash.game.state.eStates.puzzle;
		m_TestData.m_StartupPuzzleLevel = SimSetup.CurrentPlaylist.GetLevelIndex();
		SimSetup.LoadAI(SimSetup.CurrentPlaylist.GetAIName());
	}

	/// <summary>
	/// Scans the arguments in order and matches each case-insensitively; unknown ones are skipped,
	/// including the program path that GetCommandLineArgs puts first. A switch that takes a value
	/// consumes the next argument only when it parses, or for -ai and -playlist when it resolves;
	/// otherwise that argument is examined as a switch itself. Later switches overwrite earlier
	/// ones, so "-simulate -playthroughsimulate" ends with NormalPlaythrough and the map stage.
	/// </summary>
	void ApplyCommandLineArguments( string[] args)
	{
		for(int i = 0; i < args.Length; i++)
		{
			switch(args[i].ToLower())
			{
				case "-simulate" :
				{
					// Continuous also makes OnEnable pick the first level from the simulation
					// range.
					SimSetup.m_SimulationType = TestSetup.SimulationType.Continuous;
					Get.m_StartupStageIndex = leash.game.state.eStates.puzzle;
					break;
				}
				case "-simlevelstart" :
				{
					int startLevel;
					if(i+1 < args.Length && int.TryParse(args[i+1], out startLevel))
					{
						SimSetup.m_LevelIndexStart = startLevel;
						++i;
					}
					break;
				}
				case "-simlevelend" :
				{
					int endLevel;
					if(i+1 < args.Length && int.TryParse(args[i+1], out endLevel))
					{
						SimSetup.m_LevelIndexEnd = endLevel;
						++i;
					}
					break;
				}
				case "-simtimeout" :
				{
					int timeOutMinutes = 0;
					if(i+1 < args.Length && int.TryParse(args[i+1], out timeOutMinutes))
					{
						SimSetup.m_SimTimeOutMinutes = timeOutMinutes;
						++i;
					}
					break;
				}
				case "-simspeed" :
				{
					float factor = 1.0f;
					if(i+1 < args.Length && float.TryParse(args[i+1], out factor))
					{
						SimSetup.m_SimulationSpeed = factor;
						++i;
					}
					break;
				}
				case "-startuplevel" :
				{
					int startLevelNumber;
					if(i+1 < args.Length && int.TryParse(args[i+1], out startLevelNumber))
					{
						// A 1-based overall level number, which ApplyStartupLevel turns into
						// progress.
						Get.m_StartupPuzzleLevel = startLevelNumber;
						Get.m_StartupStageIndex = leash.game.state.eStates.puzzle;
						++i;
					}
					break;
				}
				case "-ai" :
				{
					if(i+1 < args.Length)
					{
						string selectedAI = args[i+1];
						AIWeights weights = ConfigAsset<AIWeightBank>.Instance.GetAIWeights(selectedAI);
						if(weights != null)
						{
							SimSetup.CurrentLoadedWeights = weights;
							++i;
						}
					}
					break;
				}
				case "-playlist" :
				{
					if (i+1 < args.Length)
					{
						string selectedPlaylist = args[i+1];
						AIPlaylist playlist = AIPlaylist.ImportAIPlaylistFromFile(selectedPlaylist);
						if (playlist != null)
						{
							SimSetup.CurrentPlaylist = playlist;
							SimSetup.m_SimulationType = TestSetup.SimulationType.Playlist;
							++i;
						}
					}
					break;
				}
				case "-unlimitedmoves" :
				{
					Get.m_UnlimitedMoves = true;
					break;
				}
				case "-disablemovies":
				{
					MMT.MobileMovieManager.DisableAllMovies();
					break;
				}
				case "-playthroughsimulate":
				{
					SimSetup.m_SimulationType = TestSetup.SimulationType.NormalPlaythrough;
					// A playthrough starts on the map rather than in a puzzle.
					Get.m_StartupStageIndex = leash.game.state.eStates.map;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Treats m_StartupPuzzleLevel as 1-based. For 5, hidden levels are shown, progress is
	/// simulated up to overall index 4 and the level at index 4 is selected. Zero or below does
	/// nothing; Get and both subsystems must be present.
	/// </summary>
	public static void ApplyStartupLevel()
	{
		int index = Get.m_StartupPuzzleLevel;
		if(index > 0)
		{
			//Go to saga.
			IPlayerProgress progress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
			IGameManager manager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
			progress.ShowHiddenLevels();
			progress.SimulateLevelProgressUpToIndex(index-1);
			LevelRuntime newLevel = progress.GetLevelFromOverallIndex(index-1, true);
			manager.SetSelected(newLevel);
		}
	}
				
	void OnEnable()
	{
		// A component without data gets fresh defaults, so Get is not null while enabled.
		TestSetup.Get = m_TestData ?? new TestData();
		m_TestData = Get;	// the setup steps below (ApplySimulationTestSetup) work on the component's data: the one in use
		// Arguments are applied after Get is set because the switch handlers write through Get and
		// SimSetup.
		ApplyCommandLineArguments(System.Environment.GetCommandLineArgs());
		// Only continuous simulation picks its start level here; other types keep
		// m_StartupPuzzleLevel as set.
		if(SimSetup.m_SimulationType == TestSetup.SimulationType.Continuous)
		{
			ApplySimulationTestSetup();
		}

		// The toggle is stored only when the progress subsystem exists, and progress is
		// reinitialized after the flag changes.
		DebugMenu.AddBool("Levels/Test Chapters", Get.m_TestChapters, delegate(bool value) 
                {
                    leash.game.progress.IPlayerProgress progress = SubsystemContainerSingleton<GameSystems>.Get<leash.game.progress.IPlayerProgress>();
                    if (progress != null)
                    {
                        Get.m_TestChapters = value;
                        progress.Reinitialize();
                    }
                }, true);
	}
	
	void OnDisable()
	{
		// Clearing the shared reference makes IsSimulating false and makes SimSetup and NetSetup
		// return null.
		TestSetup.Get = null;
	}
	
	/// <summary>
	/// Settings for simulated slow or failing HTTP. The defaults are a delay with mean 0.5 s and
	/// standard deviation 0.15 s, and a failure rate of 0.35.
	/// </summary>
	[System.Serializable]
	public class NetworkSetup
	{
		public bool SimulateSlowHttp = false;
		public bool SimulateLossyHttp = false;
		public float SlowHttpDelaySecondsMean = 0.5f;
		public float SlowHttpDelaySecondsStdDev = 0.15f;
		public float LossyHttpFailureRate = 0.35f;
	}
	
	/// <summary>
	/// Defaults describe a normal run starting on the title screen; m_StartupPuzzleLevel 0 means no
	/// level is forced.
	/// </summary>
	[System.Serializable]
	public class TestData
	{
		public leash.game.state.eStates m_StartupStageIndex = leash.game.state.eStates.title;
		public bool m_LowMemorySetup       = false;
		public bool m_LowResSetup          = false;
		public int m_StartupPuzzleLevel    = 0;
		public bool m_DemoMode             = false;
		
		public bool m_ShowPuzzleResourceName = false;
		
		public bool m_FreeChaining         = false;
		public bool m_SkipPresentations    = false;

		public bool m_AllPowerups          = false;
		public bool m_UnlimitedMoves       = false;
		public bool m_TestChapters =  false; 
		public bool m_AssistanceEnabled	   = false;
		public bool m_OverrideParseLogin   = false;
		public bool m_VerboseUserDebug     = false;
		public bool m_LocalizationTest     = false;
		public bool m_OverrideCOPPA        = true;
		public bool m_IsOfAge              = true;
		public bool m_EnableOfferwall      = true;
		public string m_FacebookID         = string.Empty;
		public string m_Email              = string.Empty;
		public string m_User;
		public bool m_ForceCutsceneVersion = false;
		public int m_CutsceneVersion = 0;
		public bool m_AutoWinLevel  = false;
		public bool m_AutoFailLevel = false;
		public List<string> m_DebugFacebookFriends = new List<string>();
		public string m_TitleScreenAnimPrefab;
		public string m_PostGameAnimPrefab;
		public bool m_AlwaysFirstBoot  = false;
		public bool m_AlwaysShowIntermittentShare = false;
		public bool m_UseTestPowerupsOnly          = false;
		public int                   m_ForceFTUEVariant = -1;
		public string                m_VideoAdFrequency_Hours = string.Empty;
		public int                   m_ForceIntermittentShareIndex = -1;
		
		public bool m_AllowAnalyticsInEditor = false;
		public string m_X10_Buckets;
		public List<string> m_DeviceGroups = null;
		public List<string> m_Qualifications = null;

		public List<zCrazyKitchenCredits.Credit> m_Credits = null;

		public TextAsset m_GameConfigAndQualifications;

		public SimulationSetup m_SimulationSetup = new SimulationSetup();
		public NetworkSetup m_NetworkSetup = new NetworkSetup();
	}
	
	/// <summary>
	/// Registers debug menu entries that edit the shared simulation timeout (0 to 20 minutes) and
	/// the unlimited-moves and all-powerups flags, plus actions that switch the simulation type.
	/// Get must be set.
	/// </summary>
	void SetupDebugMenu()
	{
		DebugMenu.AddInt( "TestSetup/Sim Timeout", TestSetup.SimSetup.m_SimTimeOutMinutes, 0, 20,
			delegate(int value) 
				{ 
					TestSetup.SimSetup.m_SimTimeOutMinutes = value;
				}, 
			false);
		
		DebugMenu.AddBool( "TestSetup/UnlimitedMoves", Get.m_UnlimitedMoves,
			delegate(bool value) 
				{ 
					Get.m_UnlimitedMoves = value;
				}, 
			false);	
		
		DebugMenu.AddBool( "TestSetup/AllPowerups", Get.m_AllPowerups,
			delegate(bool value)
				{
					Get.m_AllPowerups = value;
				},
			false);
		
		DebugMenu.AddAction( "TestSetup/One Shot Simulate", OneShotSimulate);
		DebugMenu.AddAction( "TestSetup/Continuous Simulate", ContinuousSimulate);
		DebugMenu.AddAction( "TestSetup/Normal Playthrough Simulate", NormalPlaythroughSimulate);
		DebugMenu.AddAction( "TestSetup/Disable Simulation", DisableSimulate);
	}
	
	/// <summary>
	/// Switches to a single simulation and calls CheckSimStart(true) on the current puzzle, if one
	/// exists; the int argument is not read.
	/// </summary>
	void OneShotSimulate(int dummy)
	{
		TestSetup.SimSetup.m_SimulationType = TestSetup.SimulationType.OneShot;
		if(Puzzle.Get != null)
		{
			Puzzle.Get.CheckSimStart(true);
		}
	}
	
	void ContinuousSimulate(int dummy)
	{
		TestSetup.SimSetup.m_SimulationType = TestSetup.SimulationType.Continuous;
		if(Puzzle.Get != null)
		{
			Puzzle.Get.CheckSimStart(true);
		}
	}
	
	/// <summary>
	/// A playthrough is started from the saga map instead of the puzzle.
	/// </summary>
	void NormalPlaythroughSimulate(int dummy)
	{
		TestSetup.SimSetup.m_SimulationType = TestSetup.SimulationType.NormalPlaythrough;
		if(SagaMap.Get != null)
		{
			SagaMap.Get.CheckSimStart(true);
		}
	}
	
	/// <summary>
	/// Only the puzzle is told through CheckSimStart(false); the saga map is not notified.
	/// </summary>
	void DisableSimulate(int dummy)
	{
		TestSetup.SimSetup.m_SimulationType = TestSetup.SimulationType.None;
		if(Puzzle.Get != null)
		{
			Puzzle.Get.CheckSimStart(false);
		}
	}
}
