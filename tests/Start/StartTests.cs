using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Host;
using leash.core.config;
using leash.core.subsystems;
using leash.game;
using leash.game.state;
using leash.game.progress;
using leash.game.ui;
using leash.game.systems;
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
		private void Start(Action beforeStart = null)
		{
			TestEngine.Fresh();
			ZEventSystem.AddListener<GameStateEvent>(e => m_States.Add(e.state));
			ZEventSystem.AddListener<GameStartup.SubsystemInitComplete>(e => m_InitCompletes++);
			StartScene.Prepare(StandIn.DataPath);
			beforeStart?.Invoke();
			UnityEngine.SceneManagement.SceneManager.LoadScene(StartScene.kSceneName);
		}

		private void RunUntil(Func<bool> condition)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(20);
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < end, "The condition did not come true; roots: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.name)) + "; states: " + string.Join(", ", m_States) + "; buttons: " + string.Join(", ", Program.ActiveButtons().Select(b => Program.PathOf(b.transform))) + "; all: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>().Select(b => Program.PathOf(b.transform) + b.isActiveAndEnabled)));
				StandIn.RunFrames(1);
				Thread.Sleep(1);
			}
		}

		// The title's age gate (a new player): the age slider moved, and accepted, by the host's input lines.
		private void EnterAge()
		{
			string coppa = "UIGlobal/AboveLoadingScreenParent/Coppa(Clone)";
			RunUntil(() => TitleShows() && SliderShows(coppa + "/AgeSlider"));
			Assert.True(Program.Play("slide " + coppa + "/AgeSlider 12"));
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

		[Fact]
		public void TheStatesGoFromTitleToMapToPuzzleAndBack()
		{
			Start();
			EnterAge();
			Assert.True(Program.Play("press UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/Play"));
			RunUntil(() => m_States.LastOrDefault() == eStates.map && GameObject.Find("pfr_map(Clone)") != null);
			Assert.Null(UnityEngine.Object.FindObjectOfType<Title>());

			PlayLevelOne();
			RunUntil(() => GameObject.Find("pfr_puzzle(Clone)") != null);
			Assert.Null(GameObject.Find("pfr_map(Clone)"));
			WaitForButton("UIGlobal/HUDCanvas/GameHUD(Clone)/Quit");
			Assert.True(Program.Play("press UIGlobal/HUDCanvas/GameHUD(Clone)/Quit"));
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
				// A folder where the 2 MB test file would go: the write fails as on a full device.
				blocker = Path.Combine(StandIn.DataPath, "persistent", "StorageTestFile.file");
				Directory.CreateDirectory(blocker);
			});
			StandIn.RunFrames(5);
			Assert.NotNull(EtceteraAndroid.StandInOpenAlert);
			Assert.False(string.IsNullOrEmpty(EtceteraAndroid.StandInOpenAlert.Title));	// the built-in strings
			Assert.Equal(0, m_InitCompletes);

			Assert.True(EtceteraAndroid.StandInPressAlertButton(EtceteraAndroid.StandInOpenAlert.Buttons[0]));
			StandIn.RunFrames(5);
			Assert.NotNull(EtceteraAndroid.StandInOpenAlert);	// still short: the alert shows again

			Directory.Delete(blocker);
			Assert.True(EtceteraAndroid.StandInPressAlertButton(EtceteraAndroid.StandInOpenAlert.Buttons[0]));
			RunUntil(() => m_InitCompletes == 1 && TitleShows());
		}

		[Fact]
		public void AfterTheInactivityLimitTheGameRestartsFromTheStartScene()
		{
			Start();
			RunUntil(() => m_InitCompletes == 1);
			EnterAge();
			ConfigSettings.AppInactivityLimit = 1;

			GameStartup first = GameStartup.Instance;
			GameObject title = UnityEngine.Object.FindObjectOfType<Title>().gameObject;

			Assert.True(Program.Play("away 1.2"));
			// The restart shuts the game systems down (their event listeners with them) and loads the start scene again.
			RunUntil(() => m_States.Contains(eStates.restarttransition));
			RunUntil(() => GameStartup.Instance != null && GameStartup.Instance != first && GameSystems.Instance.IsInitialized && TitleShows());
			Assert.True(title == null);
			Assert.Equal(new[] { eStates.title, eStates.restarttransition }, m_States);
		}
		[Fact]
		public void ARoundOfLevelOneIsPlayedFromTypedLinesToItsEndAndBackToTheMap()
		{
			List<PuzzleRoundOverEvent> roundsOver = new List<PuzzleRoundOverEvent>();
			Start();
			EnterAge();
			Assert.True(Program.Play("press UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/Play"));
			WaitForButton(kLevelOneNode);
			int lives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>().lives;
			PlayLevelOne();
			RunUntil(() => global::Puzzle.get != null && global::Puzzle.get.movesEvent != null && global::Puzzle.get.movesEvent.movesLeft == 20);
			Assert.True(Program.Play("wait 30"));
			global::Puzzle puzzle = global::Puzzle.get;
			ZEventSystem.AddListener<PuzzleRoundOverEvent>(e => roundsOver.Add(e));

			// Harmless mistakes change nothing: a tap off the board, a swap that makes no match.
			Assert.True(Program.Play("tap 5 5"));
			MatchThree.CBoardAnalyzer analyzer = puzzle.MatchThree_GetBoardAnalyzer();
			MatchThree.CBoardAnalyzer.CSimpleBoard board = puzzle.MatchThree_GetSimpleBoard();
			board.Fill(puzzle);
			PuzzlePiece still = puzzle.allPieces.First(p => puzzle.GetPiece(p.coordinates + CRPair.right) != null && !analyzer.HasMove(p.coordinates, p.coordinates + CRPair.right, board));
			Assert.True(Program.Play(Drag(puzzle, still.coordinates, still.coordinates + CRPair.right)));
			Assert.True(Program.Play("wait 100"));
			Assert.Equal(20, puzzle.movesEvent.movesLeft);
			Assert.Equal(0, puzzle.progressEvent.score);

			// Moves that match, as the player sees them on the board, until the round is over.
			for (int i = 0; i < 40 && !puzzle.roundOver; i++)
			{
				MatchThree.CBoardAnalyzer.CPotentialMatch move = puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches().First(m => m.m_pBlocks != null && m.m_pBlocks.Count > 0);
				Assert.True(Program.Play(Drag(puzzle, move.m_crFrom, move.m_crTo)));
				Assert.True(Program.Play("wait 200"));
			}
			Assert.True(puzzle.roundOver);
			Assert.True(puzzle.progressEvent.score > 0);

			// The round's end: the goal reached, the win presentation and the post-round popup; or, out of moves short of
			// the goal, the offer of more declined and the round lost. Next goes back to the map; a life is spent on a loss.
			string next = "UIGlobal/DialogParent/PostRoundPopup(Clone)/Next";
			if (!puzzle.progressEvent.goalAchieved)
			{
				Assert.Equal(0, puzzle.movesEvent.movesLeft);
				WaitForButton("UIGlobal/DialogParent/OutOfMoves(Clone)/Quit");
				Assert.True(Program.Play("press UIGlobal/DialogParent/OutOfMoves(Clone)/Quit"));
				next = "UIGlobal/StackedDialogParent/PostGameFail(Clone)/Next";
			}
			WaitForButton(next);
			Assert.Single(roundsOver);
			bool bWon = puzzle.progressEvent.goalAchieved;
			Assert.True(bWon || puzzle.progressEvent.m_RoundResult == PuzzleProgressEvent.RoundResult.Loss);
			Assert.True(Program.Play("press " + next));
			RunUntil(() => GameObject.Find("pfr_map(Clone)") != null && m_States.Last() == eStates.map);

			Assert.Equal(new[] { eStates.title, eStates.map, eStates.puzzle, eStates.map }, m_States);
			Assert.Equal(bWon ? lives : lives - 1, SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>().lives);
		}

		[Fact]
		public void TheStartSetsUpGooglePlayNotSignedInLoadsCreditsAndTakesTestSetupsStartState()
		{
			Start();
			StandIn.RunFrames(1);
			TestSetup.get.m_StartupStageIndex = eStates.map;	// the test set-up's start state, read by the first flow
			RunUntil(() => m_InitCompletes == 1 && m_States.Count > 0 && zCrazyKitchenCredits.instance != null && zCrazyKitchenCredits.instance.credits != null);

			Assert.Equal(eStates.map, m_States[0]);
			Assert.False(TestSetup.IsSimulating);
			Assert.Equal(GameMetaPlatform.PlatformType.GooglePlay, GameMetaPlatform.instance.m_ePlatformType);
			Assert.False(GameMetaPlatform.instance.IsLoggedIn);

			// A credit (a customer-service gift) is kept with the player until it is accepted.
			zCrazyKitchenCredits.Credit credit = new zCrazyKitchenCredits.Credit("Coins", 10, "Sorry!", "CustomerService");
			zCrazyKitchenCredits.instance.AddCredit(credit);
			Assert.True(zCrazyKitchenCredits.CanAcceptCredit(credit));
			Assert.Contains("Coins|10|Sorry!", zCurrentUser.instance.getString("CreditsEarned", string.Empty, UserDataStore.LocalAndServer));
			Assert.True(zCrazyKitchenCredits.CreditAccepted(credit));
			Assert.False(zCrazyKitchenCredits.CanAcceptCredit(credit));
		}

		private static string Drag(global::Puzzle puzzle, CRPair from, CRPair to)
		{
			Vector2 a = Program.ScreenOf(puzzle, from);
			Vector2 b = Program.ScreenOf(puzzle, to);
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag {0:0} {1:0} {2:0} {3:0}", a.x, a.y, b.x, b.y);
		}
	}
}
