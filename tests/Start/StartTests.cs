using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Host;
using leash.core.config;
using leash.core.network;
using leash.core.subsystems;
using leash.game;
using leash.game.state;
using leash.game.progress;
using leash.game.ui;
using leash.game.systems;
using Pets.Tests.Store;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Start
{
	// The game started as the host starts it: the start scene "pets" (GameStartup, its subsystems' GameObjects), the
	// host's prefab table, the game server stand-in; then played by the host's input lines.
	public class StartTests
	{
		private readonly List<eStates> m_States = new List<eStates>();
		private int m_InitCompletes;

		// A new player on a new device starts the game as the host does.
		private void Start(Action beforeStart = null, bool keepDevice = false)
		{
			TestEngine.Fresh(keepDevice);
			m_States.Clear();
			m_InitCompletes = 0;
			ZEventSystem.AddListener<GameStartup.SubsystemInitComplete>(e => m_InitCompletes++);
			StartScene.StateListener = e => m_States.Add(e.state);	// as the host's Main listens, again after a restart
			StartScene.Prepare(StandIn.DataPath);
			beforeStart?.Invoke();
			UnityEngine.SceneManagement.SceneManager.LoadScene(StartScene.kSceneName);
		}

		private void RunUntil(Func<bool> condition, int seconds = 20)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < end, "The condition did not come true; roots: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.name)) + "; states: " + string.Join(", ", m_States) + "; buttons: " + string.Join(", ", Program.ActiveButtons().Select(b => Program.PathOf(b.transform))) + "; all: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Select(b => Program.PathOf(b.transform) + b.isActiveAndEnabled)));
				StandIn.RunFrames(1);
				Thread.Sleep(1);
			}
		}

		// The title's age gate (a new player): the age slider moved, and accepted, by the host's input lines.
		private void EnterAge(int age = 12)
		{
			string coppa = "UIGlobal/AboveLoadingScreenParent/Coppa(Clone)";
			RunUntil(() => TitleShows() && SliderShows(coppa + "/AgeSlider"));
			Assert.True(Program.Play("slide " + coppa + "/AgeSlider " + age));
			Assert.Contains(coppa + "/Age: " + age, TestEngine.Printed("texts"));	// the age label shows the age slid to
			Assert.True(Program.Play("press " + coppa + "/Accept"));
			Assert.False(SliderShows(coppa + "/AgeSlider"));
		}

		// Until the button shows, and a moment more (a player cannot press it on the frame it appears).
		private void WaitForButton(string path)
		{
			RunUntil(() => Program.ActiveButtons().Any(b => Program.PathOf(b.transform) == path));
			Assert.True(Program.Play("wait 10"));
		}

		private const string kLevelOneNode = "pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Nodes/MapNode(Clone)";

		// On the map: level 1's node (the first), then Play on its pre-round popup.
		private void PlayLevelOne()
		{
			WaitForButton(kLevelOneNode);
			Assert.True(Program.Play("press " + kLevelOneNode));
			WaitForButton("UIGlobal/DialogParent/PreRoundPopup(Clone)/Play");
			Assert.True(Program.Play("press UIGlobal/DialogParent/PreRoundPopup(Clone)/Play"));
		}

		private static bool SliderShows(string path)
		{
			return UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Slider>().Any(s => s.isActiveAndEnabled && Program.PathOf(s.transform) == path);
		}

		private static bool TitleShows()
		{
			return UnityEngine.Object.FindObjectOfType<Title>() != null;
		}

		[Fact]
		public void TheStartInitializesEverySubsystemAndShowsTheTitle()
		{
			Start();
			RunUntil(() => m_InitCompletes == 1 && TitleShows());

			Assert.True(GameSystems.Instance.IsInitialized);
			Assert.NotNull(SubsystemContainerSingleton<GameSystems>.Get<IGameManager>());
			Assert.NotNull(SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>());
			Assert.NotNull(SubsystemContainerSingleton<GameSystems>.Get<leash.game.usermanager.IUserManager>());
			Assert.Equal(new[] { eStates.title }, m_States);
			Assert.Contains(Program.ActiveButtons(), b => Program.PathOf(b.transform) == "UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/Play");
		}

		// The title's Facebook login is offered to a player of age only: not at 12, at 30 (a new player each).
		[Fact]
		public void TheTitleShowsFacebookToAPlayerOfThirtyAndNotToAPlayerOfTwelve()
		{
			const string kFacebook = "UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/Facebook";
			Start();
			bool ageSet = false;
			ZEventSystem.AddListener<COPPAAgeSetEvent>(e => ageSet = true);	// the title's buttons follow the age set
			EnterAge();
			RunUntil(() => ageSet);
			WaitForButton("UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/Play");
			Assert.DoesNotContain(Program.ActiveButtons(), b => Program.PathOf(b.transform) == kFacebook);

			Start();
			EnterAge(30);
			WaitForButton(kFacebook);
		}

		// The app's content manifest (in its streaming assets) names a start-up bundle that the app does not ship: a new
		// phone's first start downloads it from the content server, with the loading bar on the start's wipe; the second
		// start on the same data folder finds it in the phone's cache and downloads nothing.
		[Fact]
		public void TheStartupContentIsDownloadedOnTheFirstRunWithTheLoadingBarOnTheWipeAndNotAgainOnTheSecond()
		{
			Start();
			RunUntil(() => UnityEngine.Object.FindObjectOfType<LoadingBar>() != null);
			Assert.Equal("UIGlobal/Splash/ChildRoot/LoadingBar(Clone)", Program.PathOf(UnityEngine.Object.FindObjectOfType<LoadingBar>().transform));	// on the loading screen
			RunUntil(() => m_InitCompletes == 1 && TitleShows());
			Assert.Single(TestEngine.Server.RequestsTo("/dlc/R_1.0.0/AssetBundles/android/startup_10000000"));

			Start(keepDevice: true);
			RunUntil(() => m_InitCompletes == 1 && TitleShows());
			Assert.True(SubsystemContainerSingleton<GameSystems>.Get<leash.core.assetbundles.IAssetBundleSystem>().IsBundleAvailable("startup"));
			Assert.Single(TestEngine.Server.RequestsTo("/dlc/"));
		}

		[Fact]
		public void TheStatesGoFromTitleToMapToPuzzleAndBack()
		{
			Start();
			EnterAge();
			Assert.True(Program.Play("press UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/Play"));
			WaitForButton("UIGlobal/AboveLoadingScreenParent/CreditConfirm(Clone)/Claim");	// the login promotion's credit
			Assert.True(Program.Play("press UIGlobal/AboveLoadingScreenParent/CreditConfirm(Clone)/Claim"));
			RunUntil(() => m_States.LastOrDefault() == eStates.map && GameObject.Find("pfr_map(Clone)") != null);
			Assert.Null(UnityEngine.Object.FindObjectOfType<Title>());

			PlayLevelOne();
			RunUntil(() => GameObject.Find("Intro_Max(Clone)") != null);	// the loading screen on the way in: the level's pet intro
			Assert.Contains("Intro_Max(Clone)/Text: Meet Max!", TestEngine.Printed("texts"));
			bool introDone = false;
			ZEventSystem.AddListener<PuzzlePresentationEvent>(e => introDone |= e.type == PuzzlePresentationEvent.types.IntroComplete);
			RunUntil(() => GameObject.Find("pfr_puzzle(Clone)") != null);
			Assert.Null(GameObject.Find("pfr_map(Clone)"));
			RunUntil(() => UnityEngine.Object.FindObjectOfType<UIObjectiveBanner>() != null);	// the round's goal shown at its start
			Assert.Equal("Score 1,000 points!", UnityEngine.Object.FindObjectOfType<UIObjectiveBanner>().transform.Find("Goal").GetComponent<UnityEngine.UI.Text>().text);
			RunUntil(() => introDone);	// the round can be paused once its intro is done
			// The level set's assets, which the round unloads on its way out, are loaded (its background built on the board).
			PuzzleLevelSetRes set = global::Puzzle.get.puzzleLevelData.PuzzleLevelSetRes;
			Assert.All(new[] { set.m_BackgroundRef, set.m_FTUEFingerRef, set.m_FTUEInstructionsRef }, r => Assert.NotNull(r.LoadedObject));
			Assert.NotNull(GameObject.Find("pfr_puzzle(Clone)/Puzzle/BoardBackground(Clone)"));
			StoreGame.QuitTheRound();
			RunUntil(() => GameObject.Find("Tip_Moves(Clone)") != null);	// and on the way out: a tip
			Assert.Contains("Tip_Moves(Clone)/Text: Tip: match four", TestEngine.Printed("texts"));
			RunUntil(() => GameObject.Find("pfr_map(Clone)") != null);

			Assert.Equal(new[] { eStates.title, eStates.map, eStates.puzzle, eStates.map }, m_States);
			Assert.Null(GameObject.Find("pfr_puzzle(Clone)"));
		}

		[Fact]
		public void WhenStorageIsShortTheAlertShowsAndItsButtonTestsAgainAndGoesOn()
		{
			string blocker = null;
			Start(() =>
			{
				Device.Language = "es";	// a phone set to Spanish
				// A folder where the 2 MB test file would go: the write fails as on a full device.
				blocker = Path.Combine(StandIn.DataPath, "persistent", "StorageTestFile.file");
				Directory.CreateDirectory(blocker);
			});
			StandIn.RunFrames(5);
			Assert.Equal(0, m_InitCompletes);

			// The player reads the alert (`buttons`), in the phone's language (the built-in strings), and presses its
			// button (`alert 1`).
			Assert.Contains("[host] alert \"Sin espacio\"", TestEngine.Printed("buttons"));
			Assert.True(Program.Play("alert 1"));
			Assert.NotNull(EtceteraAndroid.StandInOpenAlert);	// still short: the alert shows again

			Directory.Delete(blocker);
			Assert.True(Program.Play("alert 1"));
			Assert.Null(EtceteraAndroid.StandInOpenAlert);
			RunUntil(() => m_InitCompletes == 1 && TitleShows());
		}

		// A new player past the title's age gate and the login promotion's credit, on the map.
		private void ToTheMap(Action beforeStart = null)
		{
			Start(beforeStart);
			EnterAge();
			Assert.True(Program.Play("press UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/Play"));
			WaitForButton("UIGlobal/AboveLoadingScreenParent/CreditConfirm(Clone)/Claim");
			Assert.True(Program.Play("press UIGlobal/AboveLoadingScreenParent/CreditConfirm(Clone)/Claim"));
			RunUntil(() => m_States.LastOrDefault() == eStates.map && GameObject.Find("pfr_map(Clone)") != null);
		}

		// Level 1's FTUE steps (its level data) for a new player: the tutorial dialog shows its instruction over the board,
		// and the player's first touch closes it.
		[Fact]
		public void TheTutorialDialogShowsOnLevelOneForANewPlayerAndATouchClosesIt()
		{
			ToTheMap();
			PlayLevelOne();
			RunUntil(() => UnityEngine.Object.FindObjectOfType<UITutorialDialog>() != null && UnityEngine.Object.FindObjectOfType<UITutorialDialog>().m_DefaultFTUEDisplay.m_InstructionLabel.text.Length > 20);
			Assert.Contains("Tutorial/Bubble/Label: Swap two pieces to match three of a kind!", TestEngine.Printed("texts"));

			Assert.True(Program.Play("wait 10"));	// the player reads it, then touches the screen
			Assert.True(Program.Play("tap 5 5"));
			Assert.True(Program.Play("wait 15"));	// well before the step's own delay
			Assert.Null(UnityEngine.Object.FindObjectOfType<UITutorialDialog>());
			Assert.Equal(20, global::Puzzle.get.movesEvent.movesLeft);
		}

		// The map's end of the shipped levels opens the OK popup with its texts, whose OK closes it.
		[Fact]
		public void TheOkPopupOfTheContentsEndShowsItsTextsAndItsOkClosesIt()
		{
			string gate = "pfr_map(Clone)/MapZone_DogParkLarge(Clone)/Offset/Nodes/ContentEndGate(Clone)";	// after the last chapter
			string ok = "UIGlobal/DialogParent/OKPopup(Clone)";
			Start(() => TestEngine.CommandLine("-startuplevel", "23"));	// the last level reached (the tester's start)
			StandIn.RunFrames(1);
			TestSetup.get.m_StartupStageIndex = eStates.map;	// on the map
			WaitForButton("UIGlobal/DialogParent/CreditConfirm(Clone)/Claim");	// the shipped login promotion's credit first
			Assert.True(Program.Play("press UIGlobal/DialogParent/CreditConfirm(Clone)/Claim"));
			WaitForButton(gate);
			Assert.True(Program.Play("press " + gate));
			WaitForButton(ok + "/OK");
			Assert.Contains(ok + "/Title: More Levels Coming Soon", TestEngine.Printed("texts"));

			Assert.True(Program.Play("press " + ok + "/OK"));
			RunUntil(() => GameObject.Find(ok) == null);
			Assert.False(UIPopupManager.Instance.IsAnyDialogQueuedOrShowing());
		}

		// The map HUD's event button while the Orange Throne is on: a new player, below its required level, is told so in
		// the upcoming-pet popup, which OK closes.
		[Fact]
		public void TheEventButtonBelowTheOrangeThronesLevelOpensTheUpcomingPetPopup()
		{
			string button = "UIGlobal/HUDCanvas/MapHUD(Clone)/EventButton";
			string popup = "UIGlobal/DialogParent/UpcomingPetPopup(Clone)";
			ToTheMap();
			WaitForButton(button);
			Assert.True(Program.Play("press " + button));
			WaitForButton(popup + "/OK");
			Assert.Contains(popup + "/Description: Keep playing to unlock the Orange Throne event!", TestEngine.Printed("texts"));

			Assert.True(Program.Play("press " + popup + "/OK"));
			RunUntil(() => GameObject.Find(popup) == null);
			Assert.Equal(eStates.map, m_States.Last());
		}

		// The Dog Park's end shows the sign of the pet that the next chapter's data introduces (Chloe, level 14): her name
		// and level; a new player's press opens the upcoming-pet popup with her text, which OK closes.
		[Fact]
		public void TheDogParksUpcomingPetSignShowsChloeAndOpensHerUpcomingPetPopup()
		{
			string sign = "pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/UpcomingPet/UpcomingSign(Clone)";
			string popup = "UIGlobal/DialogParent/UpcomingPetPopup(Clone)";
			ToTheMap();
			WaitForButton(sign + "/Active");
			string texts = TestEngine.Printed("texts");
			Assert.Contains(sign + "/Name: Chloe", texts);
			Assert.Contains(sign + "/Level: Level 14", texts);

			Assert.True(Program.Play("press " + sign + "/Active"));
			WaitForButton(popup + "/OK");
			Assert.Contains(popup + "/Description: Chloe is waiting in the Big Dog Park! Reach her level to play with her.", TestEngine.Printed("texts"));
			Assert.True(Program.Play("press " + popup + "/OK"));
			RunUntil(() => GameObject.Find(popup) == null);
		}

		// Past the Orange Throne's required level (level 1 won), the event button enters the event's map: its levels' nodes
		// (the event's levels from the server) and its reward chest.
		[Fact]
		public void PastItsLevelTheEventButtonOpensTheOrangeThronesMapWithItsLevels()
		{
			string node = "pfr_OrangeThroneMap(Clone)/Nodes/MapNode(Clone)";
			Pets.Tests.Store.StoreGame.ToTheMap();	// level 1 won
			Pets.Tests.Store.StoreGame.Press("UIGlobal/HUDCanvas/MapHUD(Clone)/EventButton");
			RunUntil(() => GameObject.Find("pfr_OrangeThroneMap(Clone)") != null && GameObject.Find("pfr_map(Clone)") == null);
			RunUntil(() => Program.ActiveButtons().Count(b => Program.PathOf(b.transform) == node) == 2);

			Assert.Equal(eStates.OrangeThroneMap, SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().gameState);
			Assert.NotNull(GameObject.Find("pfr_OrangeThroneMap(Clone)/Chest/OrangeThroneChest(Clone)"));	// its reward chest
		}

		private static bool PreRoundPopupShows()
		{
			return GameObject.Find("UIGlobal/DialogParent/PreRoundPopup(Clone)") != null;
		}

		// A tester's start at level 21 (`-startuplevel 21`, the chase's first level reached) on the map: the server's chase
		// event starts, its prizes on the level and the two after it.
		[Fact]
		public void AtLevelTwentyOneTheChaseStartsOnTheMap()
		{
			Start(() => TestEngine.CommandLine("-startuplevel", "21"));
			StandIn.RunFrames(1);
			TestSetup.get.m_StartupStageIndex = eStates.map;
			RunUntil(() => SubsystemContainerSingleton<GameSystems>.Get<leash.game.chase.IChaseManager>() != null && SubsystemContainerSingleton<GameSystems>.Get<leash.game.chase.IChaseManager>().IsChaseActive);

			Assert.Equal(20, SubsystemContainerSingleton<GameSystems>.Get<leash.game.chase.IChaseManager>().GetChaseInfo(0).LevelIndex);
			Assert.Equal(new[] { eStates.map }, m_States);
		}

		// The phone's back button goes through UIGlobal's back handling: the open dialog is cancelled; with none open,
		// the map's back button goes to the title, whose Play (on its return splash) brings the map back.
		[Fact]
		public void TheBackButtonCancelsTheOpenDialogElseTheMapGoesBackToTheTitleWhosePlayBringsTheMapBack()
		{
			ToTheMap();
			Assert.True(Program.Play("press " + kLevelOneNode));
			RunUntil(PreRoundPopupShows);
			Assert.Contains("PreRoundPopup(Clone)/Score: 0", TestEngine.Printed("texts"));

			Assert.True(Program.Play("back"));
			RunUntil(() => !PreRoundPopupShows());
			Assert.Equal(eStates.map, m_States.Last());

			Assert.True(Program.Play("back"));
			RunUntil(() => m_States.Last() == eStates.title);
			WaitForButton("UIGlobal/HUDCanvas/TitleReturnSplash(Clone)/ChildRoot/TitleLoginNew(Clone)/Play");
			Assert.True(Program.Play("press UIGlobal/HUDCanvas/TitleReturnSplash(Clone)/ChildRoot/TitleLoginNew(Clone)/Play"));
			RunUntil(() => m_States.Last() == eStates.map);
			WaitForButton(kLevelOneNode);
		}

		// A phone set to Spanish: the game loads the Spanish table, and the labels show its texts.
		[Fact]
		public void APhoneSetToSpanishShowsTheSpanishTexts()
		{
			ToTheMap(() => Device.Language = "es");
			PlayLevelOne();
			RunUntil(() => GameObject.Find("Intro_Max(Clone)") != null);
			Assert.Contains("Intro_Max(Clone)/Text: ¡Conoce a Max!", TestEngine.Printed("texts"));
		}

		// The home button: the app loses focus and pauses, and on its return resumes; each return sends Facebook's
		// ActivateApp.
		[Fact]
		public void AwaySendsTheAppsPauseAndEachReturnActivatesTheApp()
		{
			ToTheMap();
			List<bool> pauses = new List<bool>();
			ZEventSystem.AddListener<ApplicationPauseEvent>(e => pauses.Add(e.pause));
			int activations = Facebook.Unity.FB.StandInActivateAppCount;

			Assert.True(Program.Play("away 0.1"));
			Assert.True(Program.Play("away 0.1"));

			Assert.Equal(new[] { true, false, true, false }, pauses);
			Assert.Equal(activations + 2, Facebook.Unity.FB.StandInActivateAppCount);
		}

		// Going away posts the Application prefab's local notifications through the phone (a new player's reminder to
		// finish the first levels, a day later); the return cancels what was posted.
		[Fact]
		public void AwaySchedulesTheLocalNotificationsAndTheReturnCancelsThem()
		{
			ToTheMap();
			string printed = TestEngine.Printed("away 0.5");

			Match scheduled = Regex.Match(printed, @"\[host\] notification in (\d+) s: Pets: Max is waiting for you! Come back and play\. \((\d+)\)");
			Assert.True(scheduled.Success, printed);
			Assert.InRange(long.Parse(scheduled.Groups[1].Value), 86390, 86400);
			Assert.DoesNotContain("Your lives are full", printed);	// a new player's lives are full: nothing to remind
			Assert.True(printed.IndexOf("[host] notification cancelled: " + scheduled.Groups[2].Value + "\n", StringComparison.Ordinal) > scheduled.Index, printed);
		}

		// With the phone's network off from the start, no request leaves the phone or reaches the server, and the game runs
		// on the config it ships; a new phone needs the content its app does not ship, so the start shows the no-network
		// prompt until the network is back. A save made while offline fails, and once online the next one goes through.
		[Fact]
		public void OfflineTheGameRunsOnTheShippedConfigAsksForTheNetworkForItsContentAndTheNextSaveGoesThroughOnceOnline()
		{
			Start(() => Assert.True(Program.Play("offline")));
			try
			{
				RunUntil(() => GameObject.Find("UIGlobal/HUDCanvas/PromptNoNetwork(Clone)")?.GetComponent<UINetworkLost>() != null);
				StandIn.RunFrames(30);
				Assert.Empty(TestEngine.Server.Requests);
				Assert.NotEmpty(Device.Requested);
				Assert.All(Device.Requested, address => Assert.Equal("127.0.0.1", address.Host));
				Assert.Equal(GAEHelper.Source.DEFAULT, GAEAppConfigService.Instance.CurrentSource);
				Assert.False(TitleShows());
			}
			finally
			{
				Assert.True(Program.Play("online"));
			}
			RunUntil(() => m_InitCompletes == 1 && TitleShows());
			Assert.Null(GameObject.Find("UIGlobal/HUDCanvas/PromptNoNetwork(Clone)"));
			Assert.Single(TestEngine.Server.RequestsTo("/dlc/"));

			ToTheMap();
			RunUntil(() => zCurrentUser.instance.isLoggedIn());
			Func<int> saves = () => TestEngine.Server.RequestsTo("/rest/user/").Count(r => r.Method == "POST" && r.Path.EndsWith("/gamestate"));
			RunUntil(() => saves() > 0);
			Assert.True(Program.Play("offline"));
			int before = saves();
			bool introDone = false;
			ZEventSystem.AddListener<PuzzlePresentationEvent>(e => introDone |= e.type == PuzzlePresentationEvent.types.IntroComplete);
			PlayLevelOne();	// Play spends a life and saves
			RunUntil(() => introDone);	// the round can be paused once its intro is done
			Assert.Equal(before, saves());

			Assert.True(Program.Play("online"));
			StoreGame.QuitTheRound();
			RunUntil(() => saves() > before);
		}

		// The phone's network off before the title and back a moment later (the host's `offline`, `wait 300`, `online`): the
		// start's sign-in, refused while offline, goes on until the network answers, so the README's round of level 1 is
		// saved to the server in the same run (the server keeps the phone's user and the level's score).
		[Fact]
		public void AfterAnOfflineStartTheSignInGoesThroughOnceOnlineAndTheRoundsSaveReachesTheServer()
		{
			Start(() => Assert.True(Program.Play("offline")));
			Assert.True(Program.Play("wait 300"));
			Assert.True(Program.Play("online"));
			PlayReadmeLines();

			int score = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().GetLevelFromOverallIndex(0).Score;
			RunUntil(() => Authentication.IsAuthenticated && TestEngine.Server.SavedState(Authentication.Session.UserID) != null
				&& Pets.Tests.Net.CloudSaveTests.Read(TestEngine.Server.SavedState(Authentication.Session.UserID)).PlayerProgress?.Chapters[0].Levels[0].Scores == score);
		}

		// Away longer than the shipped app config's inactivity limit, the game restarts from the start scene.
		[Fact]
		public void AfterTheInactivityLimitTheGameRestartsFromTheStartScene()
		{
			Start();
			RunUntil(() => m_InitCompletes == 1);
			EnterAge();
			RunUntil(() => GAEAppConfigService.Instance.CurrentSource == GAEHelper.Source.SERVER);
			Assert.Equal(2, ConfigSettings.AppInactivityLimit);	// the shipped app config's limit

			GameStartup first = GameStartup.Instance;
			GameObject title = UnityEngine.Object.FindObjectOfType<Title>().gameObject;

			Assert.True(Program.Play("away 2.5"));
			// The restart shuts the game systems down (their event listeners with them) and loads the start scene again.
			RunUntil(() => m_States.Contains(eStates.restarttransition));
			RunUntil(() => GameStartup.Instance != null && GameStartup.Instance != first && GameSystems.Instance.IsInitialized && TitleShows());
			Assert.True(title == null);
			RunUntil(() => m_States.Count == 3);	// the host's listener added again with the start scene
			Assert.Equal(new[] { eStates.title, eStates.restarttransition, eStates.title }, m_States);
		}

		// The README's example lines (host/level1.txt), played as the host's Main plays them: level 1 from the title to
		// the round's end and back to the map, its result kept in the player's progress, a life held during
		// the round as the game spends it; the tap off the board in the lines changes nothing.
		[Fact]
		public void TheReadmesExampleLinesPlayLevelOneToItsEndAndBackToTheMapTwiceAndLevelTwosNodeIsPressed()
		{
			Start();
			PlayReadmeLines();
			Assert.Equal(new[] { eStates.title, eStates.map, eStates.puzzle, eStates.map }, m_States);

			// A second run on the same data folder: the title shows no age gate, its lines say so and the rest plays.
			Start(keepDevice: true);
			PlayReadmeLines();
			Assert.Equal(new[] { eStates.title, eStates.map, eStates.puzzle, eStates.map }, m_States);

			// The second of the nodes that share a path is level 2's (unlocked by the first run's win).
			Assert.True(Program.Play("press " + kLevelOneNode + " 2"));
			RunUntil(PreRoundPopupShows);
			Assert.Equal(1, SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.OverallLevelIndex);
		}

		private void PlayReadmeLines()
		{
			IPlayerLives lives = null;
			int livesOnTheMap = -1;
			int livesInTheRound = -1;
			bool roundStarted = false;
			ZEventSystem.AddListener<PuzzlePresentationEvent>(e => roundStarted |= e.type == PuzzlePresentationEvent.types.IntroComplete);
			foreach (string line in File.ReadLines(RepositoryFile("host/level1.txt")))
			{
				if (!m_States.Contains(eStates.puzzle) && m_InitCompletes == 1)
				{
					lives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
					livesOnTheMap = lives.lives;
				}
				// The game answers the server in real time: press and slide wait for their control; the first move waits
				// for the round, which starts after the difficulty advice answers.
				string[] words = line.Split(' ');
				if ((words[0] == "tap" || words[0] == "drag") && !roundStarted)
				{
					RunUntil(() => roundStarted);	// the puzzle loads after the difficulty advice answers, and its intro plays
				}
				if (line.StartsWith("press UIGlobal/DialogParent/PostRoundPopup(Clone)/Next"))
				{
					WaitForButton(line.Substring(6));
					Assert.Contains("[host] text UIGlobal/DialogParent/PostRoundPopup(Clone)/Score: ", TestEngine.Printed("texts"));
				}
				bool tap = words[0] == "tap";
				int moves = tap ? global::Puzzle.get.movesEvent.movesLeft : 0;
				if (!Program.Play(line.Trim()))
				{
					break;
				}
				if (tap)
				{
					Assert.Equal(moves, global::Puzzle.get.movesEvent.movesLeft);
					livesInTheRound = lives.lives;
				}
			}

			Assert.NotNull(GameObject.Find("pfr_map(Clone)"));
			Assert.Equal(livesOnTheMap - 1, livesInTheRound);
			Assert.Equal(livesOnTheMap, lives.lives);	// the round won: the life given back
			LevelRuntime level = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().GetLevelFromOverallIndex(0);
			Assert.True(level.Stars > 0 && level.Score > 0);
		}

		// The server keeps what it knows in its folder: a second run on the same data folder (the same phone), after the
		// server too has started again, signs in as the same user and loads the state that the first run saved (the game
		// counts its sessions in it).
		[Fact]
		public void ASecondRunOnTheSameDataFolderLoadsTheFirstRunsStateFromTheServer()
		{
			Start();
			RunUntil(() => zCurrentUser.instance != null && zCurrentUser.instance.getInt("NumGameSessions", 0, UserDataStore.LocalAndServer) == 1);	// signed in, its state loaded
			string user = Authentication.Session.UserID;
			EnterAge();
			int saves = TestEngine.Server.RequestsTo("/rest/user/" + user + "/gamestate").Count(r => r.Method == "POST");
			WaitForButton("UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/Play");
			Assert.True(Program.Play("press UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/Play"));
			WaitForButton("UIGlobal/AboveLoadingScreenParent/CreditConfirm(Clone)/Claim");	// the login promotion's credit
			Assert.True(Program.Play("press UIGlobal/AboveLoadingScreenParent/CreditConfirm(Clone)/Claim"));
			RunUntil(() => m_States.LastOrDefault() == eStates.map && TestEngine.Server.RequestsTo("/rest/user/" + user + "/gamestate").Count(r => r.Method == "POST") > saves);

			TestEngine.Server.Restart();	// as in the host's next run
			Start(keepDevice: true);
			WaitForButton("UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/Play");
			RunUntil(() => SliderShows("UIGlobal/AboveLoadingScreenParent/Coppa(Clone)/AgeSlider") || !SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>().VisiblePopupManager.IsAnyDialogQueuedOrShowing());
			if (SliderShows("UIGlobal/AboveLoadingScreenParent/Coppa(Clone)/AgeSlider"))
			{
				EnterAge();	// the age gate asks again (the age is not in the saved state)
			}
			Assert.True(Program.Play("press UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/Play"));
			RunUntil(() => m_States.LastOrDefault() == eStates.map && zCurrentUser.instance.getInt("NumGameSessions", 0, UserDataStore.LocalAndServer) > 1);

			Assert.Equal(user, Authentication.Session.UserID);
			Assert.Equal(2, zCurrentUser.instance.getInt("NumGameSessions", 0, UserDataStore.LocalAndServer));
			Assert.Contains(TestEngine.Server.RequestsTo("/rest/user/" + user + "/gamestate"), r => r.Method == "GET");
		}

		// Test set-up's credit: loaded with the player's credits, added to their saved data and surfaced at once; left
		// unclaimed, it is loaded from the saved data on the next start and surfaced when the map (the test set-up's start
		// state) is entered, in the credit dialog, whose Claim accepts it.
		[Fact]
		public void TheStartSetsUpGooglePlayNotSignedInTakesTestSetupsStartStateAndSurfacesACreditOnTheMap()
		{
			string claim = "UIGlobal/DialogParent/CreditConfirm(Clone)/Claim";
			// The test set-up's credit as its serialized list holds it (its fields, no constructor run).
			zCrazyKitchenCredits.Credit given = (zCrazyKitchenCredits.Credit)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(zCrazyKitchenCredits.Credit));
			given.item = "life";
			given.quantity = 2;
			given.message = "Sorry!";
			given.source = "CustomerService";
			given.itemId = given.promoName = string.Empty;
			Start();
			StandIn.RunFrames(1);
			TestSetup.get.m_Credits = new List<zCrazyKitchenCredits.Credit> { given };
			WaitForButton(claim);
			Assert.Contains("life|2|Sorry!", zCurrentUser.instance.getString("CreditsEarned", string.Empty, UserDataStore.LocalAndServer));

			Start(keepDevice: true);
			StandIn.RunFrames(1);
			TestSetup.get.m_StartupStageIndex = eStates.map;	// the test set-up's start state, read by the first flow
			ZEventSystem.AddListener<GameStateEvent>(e => Pets.Tests.Store.StoreGame.HadTheLoginPromotion());	// (the test's credit the only one)
			RunUntil(() => m_States.Count > 0 && zCrazyKitchenCredits.instance != null && zCrazyKitchenCredits.instance.credits != null);
			zCrazyKitchenCredits.Credit credit = Assert.Single(zCrazyKitchenCredits.instance.credits);
			Assert.False(credit.IsBeingClaimed);
			WaitForButton(claim);

			Assert.Equal(new[] { eStates.map }, m_States);
			Assert.NotNull(GameObject.Find("pfr_map(Clone)"));
			Assert.True(credit.IsBeingClaimed);
			string texts = TestEngine.Printed("texts");
			Assert.Contains("CreditConfirm(Clone)/Title: Lives!", texts);
			Assert.Contains("CreditConfirm(Clone)/Description: Sorry!", texts);
			Assert.Contains("CreditConfirm(Clone)/Amount/Label: 2", texts);
			Assert.False(TestSetup.IsSimulating);
			Assert.Equal(GameMetaPlatform.PlatformType.GooglePlay, GameMetaPlatform.instance.m_ePlatformType);
			Assert.False(GameMetaPlatform.instance.IsLoggedIn);

			Assert.True(Program.Play("press " + claim));
			Assert.False(zCrazyKitchenCredits.CanAcceptCredit(credit));
			Assert.DoesNotContain("life|2|Sorry!", zCurrentUser.instance.getString("CreditsEarned", string.Empty, UserDataStore.LocalAndServer));
		}

		// The process's -simulate hands the rounds to the AI from the start, over the levels -simlevelstart and -simlevelend
		// name: it wins level 1 and level 2 (each round over, its popup closed) and the game goes on to the next round.
		[Fact]
		public void WithSimulateTheAIWinsTheLevelsItIsGivenAndTheGameGoesOn()
		{
			List<string> won = new List<string>();
			int rounds = 0;
			Start(() =>
			{
				TestEngine.CommandLine("-simulate", "-simlevelstart", "1", "-simlevelend", "2", "-simspeed", "5");
				ZEventSystem.AddListener<PuzzleRoundStartEvent>(e => rounds++);
				ZEventSystem.AddListener<PuzzleRoundOverEvent>(e => won.Add((SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.OverallLevelIndex + 1) + (e.puzzle.progressEvent.goalAchieved ? " won" : " lost")));
			});

			RunUntil(() => won.Contains("1 won") && won.Contains("2 won") && rounds > won.Count, 120);

			Assert.True(TestSetup.IsSimulating);
			Assert.DoesNotContain(won, r => r.EndsWith("lost"));
			Assert.Equal(eStates.puzzle, m_States.First());
		}

		// The AI's range holds from its first round: with -simlevelstart 2 -simlevelend 3 the simulation's first round is
		// level 2 (TestSetup sets the start level to the range's first as it takes the command line), then level 3.
		[Fact]
		public void WithSimulateTheFirstRoundIsTheFirstLevelOfTheAIsRange()
		{
			List<int> levels = new List<int>();
			Start(() =>
			{
				TestEngine.CommandLine("-simulate", "-simlevelstart", "2", "-simlevelend", "3", "-simspeed", "5");
				ZEventSystem.AddListener<PuzzleRoundStartEvent>(e => levels.Add(SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.OverallLevelIndex + 1));
			});

			RunUntil(() => levels.Count >= 2, 120);

			Assert.Equal(new[] { 2, 3 }, levels.Take(2));
		}

		private static string RepositoryFile(string relative, [System.Runtime.CompilerServices.CallerFilePath] string thisFile = "")
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", relative));
		}
	}
}
