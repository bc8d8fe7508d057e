using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.ea.pets.model.proto;
using leash.core.subsystems;
using leash.game;
using leash.game.logging;
using leash.game.powerups;
using leash.game.progress;
using leash.game.puzzle;
using leash.game.resourcemanager;
using leash.game.state;
using leash.game.ui;
using leash.game.usermanager;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Puzzle
{
	// A subsystem or model of another part that the board calls: it answers what the test sets and records the calls.
	public class Recorder : DispatchProxy
	{
		public readonly Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();
		public readonly List<string> Calls = new List<string>();

		public static T Make<T>(Dictionary<string, Func<object[], object>> answers = null) where T : class
		{
			T t = Create<T, Recorder>();
			if (answers != null)
			{
				foreach (KeyValuePair<string, Func<object[], object>> answer in answers)
				{
					((Recorder)(object)t).Answers[answer.Key] = answer.Value;
				}
			}
			return t;
		}

		public static List<string> CallsOf(object t)
		{
			return ((Recorder)t).Calls;
		}

		protected override object Invoke(MethodInfo m, object[] args)
		{
			Calls.Add(m.Name);
			Func<object[], object> answer;
			if (Answers.TryGetValue(m.Name, out answer))
			{
				return answer(args);
			}
			if (m.Name == "GetDependencies")
			{
				return new Type[0];
			}
			if (m.IsGenericMethod && m.Name == "QualitySelector")
			{
				return args[0];
			}
			if (m.ReturnType == typeof(IEnumerator))
			{
				return Enumerable.Empty<object>().GetEnumerator();
			}
			return (m.ReturnType.IsValueType && m.ReturnType != typeof(void)) ? Activator.CreateInstance(m.ReturnType) : null;
		}
	}

	// The puzzle state as the game starts it: the level selected in the game manager, the puzzle prefab (pfr_puzzle)
	// and the piece prefabs built in code as the host builds them, the puzzle instantiated under the frame loop.
	internal sealed class PuzzleBoard : IDisposable
	{
		public global::Puzzle Puzzle;
		public LevelRuntime Level;
		public IPlayerLives Lives;
		public ICurrentUser User;
		public readonly List<ZGameEvent> Events = new List<ZGameEvent>();
		public readonly List<string> Errors = new List<string>();
		private readonly List<Action> m_Unlisten = new List<Action>();

		public static PuzzleBoard Start(string levelGuid = "level-001")
		{
			PuzzleBoard board = new PuzzleBoard();
			TestEngine.Fresh();	// with the ZProcessor, the Resources folder and a data folder of its own
			Application.logMessageReceived += board.OnLog;
			RegisterPrefabs();
			new GameObject("Input").AddComponent<InputTracker>();
			new GameObject("TestSetup").AddComponent<TestSetup>();
			TestSetup.Get.m_SkipPresentations = true;
			new GameObject("DynamicDifficulty").AddComponent<DynamicDifficultyManager>();

			board.Level = new LevelRuntime();
			PuzzleLevelConfig.LevelData data = (PuzzleLevelConfig.LevelData)Activator.CreateInstance(typeof(PuzzleLevelConfig.LevelData), true);
			data.LevelReference = new WeakAssetReference(levelGuid, levelGuid);
			data.FtuePopupPrefab = new WeakAssetReference(string.Empty, string.Empty);
			board.StartSubsystems();
			leash.core.config.GAEAppConfigService.Instance.LoadDefault();
			new GameObject("GameMetaPlatform").AddComponent<GameMetaPlatform>();
			GameObject dialogParent = new GameObject("DialogParent");
			dialogParent.AddComponent<UIDialogAnimParent>();
			UIPopupManager.Instance.InitializePopupManager(dialogParent.AddComponent<Animator>());
			UIPopupManager.Instance.PopupPrefabDictionary = new Dictionary<UIDialogType, string>
			{
				{ UIDialogType.OutOfMoves, "Assets/Resources/Puzzle/OutOfMovesPopup.prefab" },
				{ UIDialogType.PostRoundPopup, "Assets/Resources/Puzzle/PostRoundPopup.prefab" },
				{ UIDialogType.PostGameFail, "Assets/Resources/Puzzle/PostGameFailPopup.prefab" },
			};
			AchievementTracker.Instance.Initialize();
			board.Level.Build(data, null, 0, 0, 0, true, false, false, false);
			board.Level.InitializePersistentData(new LevelSaveData());
			board.Level.BuildMetadata();

			board.Listen<PuzzleRoundStartEvent>();
			board.Listen<PuzzleRoundOverEvent>();
			board.Listen<PuzzleMoveCompleteEvent>();
			board.Listen<PuzzleMovesEvent>();
			board.Listen<PuzzleProgressEvent>();
			board.Listen<PuzzleOutOfMovesEvent>();
			board.Listen<GameRequestStateEvent>();
			board.Listen<CancelPowerupEvent>();

			board.Puzzle = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("pfr_puzzle")).GetComponent<global::Puzzle>();
			StandIn.RunFrames(150);
			UIGameHUD.get.enabled = false;
			return board;
		}

		// The board's own subsystems (the resource manager, the shutdown hook) are the game's; those of the other parts
		// (game manager, UI, user, lives, progress, powerups, audio, analytics, dialogs, preferences) answer what the
		// board reads of them and record its calls.
		private void StartSubsystems()
		{
			CommonLevelSetRes levelSet = CommonLevelSetRes.Load;
			levelSet.Build();
			Canvas hudCanvas = new GameObject("HUDCanvas").AddComponent<Canvas>();
			Powerups powerups = ScriptableObject.CreateInstance<Powerups>();
			powerups.m_Powerups = new List<Powerup>
			{
				new Powerup { m_DisplayName = "#Powerup_SmallMallet_Title", m_InGameUnlockLevel = 1, m_UnlockCount = 1 },
			};
			RoundHistoryTracker history = new RoundHistoryTracker();
			Lives = Recorder.Make<IPlayerLives>();
			User = Recorder.Make<ICurrentUser>(new Dictionary<string, Func<object[], object>>
			{
				{ "getListInt", a => new List<int>() },
				{ "GetPlayerGameLog", a => new List<PlayerGameLog>() },
			});

			SubsystemContainer.CreatorDefinitions definitions = new SubsystemContainer.CreatorDefinitions();
			definitions.Register<IResourceManager, ResourceManager>();
			definitions.Register<leash.core.assetbundles.IAssetBundleSystem>(() => Recorder.Make<leash.core.assetbundles.IAssetBundleSystem>());
			definitions.Register<leash.game.assetbundles.IAssetBundleDownloader>(() => Recorder.Make<leash.game.assetbundles.IAssetBundleDownloader>());
			Register(definitions, "leash.core.shutdown.IShutdownHook", "leash.core.shutdown.ShutdownHook");
			definitions.Register<IGameManager>(() => Recorder.Make<IGameManager>(new Dictionary<string, Func<object[], object>>
			{
				{ "get_SelectedLevelRuntime", a => Level },
				{ "get_levelSetPrefabs", a => levelSet },
				{ "get_gameState", a => eStates.puzzle },
				{ "CalcPostPuzzleState", a => eStates.map },
			}));
			definitions.Register<IUIGlobal>(() => Recorder.Make<IUIGlobal>(new Dictionary<string, Func<object[], object>> { { "get_HUDCanvas", a => hudCanvas } }));
			definitions.Register<IUserManager>(() => Recorder.Make<IUserManager>(new Dictionary<string, Func<object[], object>> { { "get_currentUser", a => User } }));
			definitions.Register<IPlayerLives>(() => Lives);
			definitions.Register<IPlayerProgress>(() => Recorder.Make<IPlayerProgress>(new Dictionary<string, Func<object[], object>>
			{
				{ "get_RoundHistory", a => history },
				{ "GetFurthestUnlockedLevel", a => Level },
			}));
			definitions.Register<IPowerupDefinitionManager>(() => Recorder.Make<IPowerupDefinitionManager>(new Dictionary<string, Func<object[], object>> { { "get_PowerupsDB", a => powerups } }));
			definitions.Register<Assets.Pets.Scripts.IAudioManager>(() => Recorder.Make<Assets.Pets.Scripts.IAudioManager>());
			definitions.Register<leash.game.analytics.IAnalytics>(() => Recorder.Make<leash.game.analytics.IAnalytics>());
			definitions.Register<IDialogManager>(() => Recorder.Make<IDialogManager>());
			definitions.Register<WelmeRa.IPlayerPrefs>(() => Recorder.Make<WelmeRa.IPlayerPrefs>());
			GameSystems.Instance.Shutdown();
			Assert.Equal(InitializeResult.Success, GameSystems.Instance.InitializeSynchronous(definitions, new List<ISubsystem>()));
		}

		// A subsystem the container registers as the game does, whose types are internal to the game.
		private static void Register(SubsystemContainer.CreatorDefinitions definitions, string sInterface, string sClass)
		{
			Assembly game = typeof(global::Puzzle).Assembly;
			MethodInfo register = typeof(SubsystemContainer.CreatorDefinitions).GetMethods().First(m => m.Name == "Register" && m.GetGenericArguments().Length == 2);
			register.MakeGenericMethod(game.GetType(sInterface), game.GetType(sClass)).Invoke(definitions, null);
		}

		private static void RegisterPrefabs()
		{
			for (int n = 1; n <= 4; n++)
			{
				int nPiece = n;
				StandIn.RegisterPrefab("Puzzle/Pieces/P" + nPiece, go =>
				{
					PuzzlePiece piece = go.AddComponent<PuzzlePiece>();
					piece.m_PieceType = (CommonLevelSetRes.ePrefabTypes)nPiece;
					piece.m_MatchingPieceType = (PuzzlePiece.eMatchingPieceType)(nPiece - 1);
					piece.m_MatchingType = PuzzlePiece.eMatchingTypes.matching;
				});
			}
			StandIn.RegisterPrefab("Puzzle/MatchBorder", go =>
			{
				go.AddComponent<MeshFilter>();
				go.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
				PuzzleMatchBorder border = go.AddComponent<PuzzleMatchBorder>();
				border.m_HorizontalEdgeMesh = new Mesh();
				border.m_VerticalEdgeMesh = new Mesh();
				border.m_OutsideCornerMesh = new Mesh();
				border.m_InsideCornerMesh = new Mesh();
			});
			// The round's popups (issue 10's dialogs): here only a dialog of their type, that the popup manager queues.
			StandIn.RegisterPrefab("Puzzle/OutOfMovesPopup", go => go.AddComponent<UILeashDialog>().m_DialogType = UIDialogType.OutOfMoves);
			StandIn.RegisterPrefab("Puzzle/PostRoundPopup", go => go.AddComponent<UILeashDialog>().m_DialogType = UIDialogType.PostRoundPopup);
			StandIn.RegisterPrefab("Puzzle/PostGameFailPopup", go => go.AddComponent<UILeashDialog>().m_DialogType = UIDialogType.PostGameFail);
			// The in-round hammer that PuzzleLevelGameRes names: a mod that hits the spot it is dropped on.
			StandIn.RegisterPrefab("Puzzle/Powerups/Hammer", go =>
			{
				go.AddComponent<PuzzlePieceMod>().m_Type = PuzzlePieceMod.eTypes.FriendHammer;
				go.AddComponent<SPPowerupHammer>();
			});
			StandIn.RegisterPrefab("Puzzle/UIScorePop", go => go.AddComponent<UIScorePop>());
			StandIn.RegisterPrefab("Puzzle/PieceDarken", go => { });
			StandIn.RegisterPrefab("Puzzle/PuzzleScene", go =>
			{
				ZEnvironment environment = go.AddComponent<ZEnvironment>();
				environment.m_SceneCamera = Child(go, "Camera").AddComponent<Camera>();
				environment.m_CenterAnchor = go.transform;
			});
			StandIn.RegisterPrefab("Puzzle/GameHUD", go =>
			{
				UIGameHUD hud = go.AddComponent<UIGameHUD>();
				hud.m_AnchorPuzzleTopRight = Child(go, "TopRight").transform;
				hud.m_AnchorPuzzleTopRight.localPosition = new Vector3(4, 4, 10);
				hud.m_AnchorPuzzleBottomLeft = Child(go, "BottomLeft").transform;
				hud.m_AnchorPuzzleBottomLeft.localPosition = new Vector3(-4, -4, 10);
				hud.m_UnityMoves = Child(go, "Moves").AddComponent<TMPro.TextMeshProUGUI>();
			});
			StandIn.RegisterPrefab("pfr_puzzle", Host.Prefabs.PuzzleBoard);
		}

		private static GameObject Child(GameObject parent, string name)
		{
			GameObject child = new GameObject(name);
			child.transform.parent = parent.transform;
			return child;
		}

		private void Listen<T>() where T : ZGameEvent
		{
			ZEventSystem.EventDelegate<T> listener = e => Events.Add(e);
			ZEventSystem.AddListener(listener);
			m_Unlisten.Add(() => ZEventSystem.RemoveListener(listener));
		}

		private void OnLog(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Exception || type == LogType.Error)
			{
				Errors.Add(condition + "\n" + stackTrace);
			}
		}

		// The errors and exceptions the board logged, save those of the HUD's own Start (the test HUD has only the
		// fields the board reads) and of the messages with no receiver.
		public List<string> BoardErrors()
		{
			return Errors.Where(e => !e.Contains("UIGameHUD.Start") && !e.Contains("has no receiver")).ToList();
		}

		// The puzzle leaves the scene as the game unloads it (OnDisable finalizes the round), then the subsystems shut down.
		public void Dispose()
		{
			if (Puzzle != null)
			{
				UnityEngine.Object.DestroyImmediate(Puzzle.gameObject);
			}
			foreach (Action unlisten in m_Unlisten)
			{
				unlisten();
			}
			Application.logMessageReceived -= OnLog;
			GameSystems.Instance.Shutdown();
			Singleton.DestroySingletons();
			ZEventSystem.Shutdown();
			DebugMenu.Shutdown();
		}

		public List<T> Raised<T>() where T : ZGameEvent
		{
			return Events.OfType<T>().ToList();
		}

		// The player swipes the first piece of a move that makes a match towards the other.
		public void PlayAMatch()
		{
			MatchThree.CBoardAnalyzer.CPotentialMatch move = Puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches().First(m => m.m_pBlocks != null && m.m_pBlocks.Count > 0);
			Swipe(move.m_crFrom, move.m_crTo);
		}

		// The player's finger on the device: pressed on the first piece, dragged onto the other, lifted.
		public void Swipe(CRPair crFrom, CRPair crTo)
		{
			Swipe(ScreenOf(crFrom), ScreenOf(crTo));
		}

		public void Swipe(Vector2 vFrom, Vector2 vTo)
		{
			Input.StandInTouch(0, TouchPhase.Began, vFrom);
			StandIn.RunFrames(2);
			Input.StandInTouch(0, TouchPhase.Moved, Vector2.Lerp(vFrom, vTo, 0.5f));
			StandIn.RunFrames(2);
			Input.StandInTouch(0, TouchPhase.Moved, vTo);
			StandIn.RunFrames(2);
			Input.StandInTouch(0, TouchPhase.Ended, vTo);
			StandIn.RunFrames(200);
			Input.StandInReset();
		}

		public void Tap(CRPair cr)
		{
			Vector2 v = ScreenOf(cr);
			Input.StandInTouch(0, TouchPhase.Began, v);
			StandIn.RunFrames(2);
			Input.StandInTouch(0, TouchPhase.Ended, v);
			StandIn.RunFrames(2);
			Input.StandInReset();
		}

		// Where the board spot is on the screen, through the scene camera.
		public Vector2 ScreenOf(CRPair cr)
		{
			Vector3 vWorld = Puzzle.transform.TransformPoint(Puzzle.GetBoardSpot(cr).localPosition);
			return ZEnvironment.get.m_SceneCamera.WorldToScreenPoint(vWorld);
		}

		// The in-round hammer of the test's powerup definitions, with nCount of them, and its button in the HUD.
		public UIPowerupButton HammerButton(int nCount, out PowerupInventoryItem hammer)
		{
			PowerupInventoryEvent inventory = new PowerupInventoryEvent();
			inventory.Load(null, UserDataStore.Local);
			hammer = inventory.getInv("#Powerup_SmallMallet_Title");
			if (nCount > 0)
			{
				hammer.gifted(nCount, "test");
			}
			UIPowerupButton button = new GameObject("PowerupButton").AddComponent<UIPowerupButton>();
			button.SetupForInventory(hammer);
			return button;
		}

		public Dictionary<BoardSpot, PuzzlePiece> Pieces()
		{
			return Puzzle.board.ToDictionary(bs => bs, bs => bs.puzzlePiece);
		}

		public bool HasMatch()
		{
			MatchThree.CBoardAnalyzer analyzer = Puzzle.MatchThree_GetBoardAnalyzer();
			MatchThree.CBoardAnalyzer.CSimpleBoard simpleBoard = Puzzle.MatchThree_GetSimpleBoard();
			simpleBoard.Fill(Puzzle);
			analyzer.BuildInitialBoard(simpleBoard, true);
			return analyzer.CalcHasMatches(simpleBoard);
		}

		public int PiecesOnTheirSpots()
		{
			return Puzzle.board.Count(bs => bs.puzzlePiece != null && bs.puzzlePiece.boardSpot == bs && !bs.puzzlePiece.IsDying);
		}
	}

	public class PuzzleBoardTests
	{
		[Fact]
		public void TheSelectedLevelLoadsWithItsPieceSetsAndFillers()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			PuzzleLevelData data = board.Puzzle.puzzleLevelData;

			Assert.Equal(5, data.rows);
			Assert.Equal(5, data.columns);
			Assert.Equal(1000, data.scoreGoal);
			Assert.Equal(4, data.GetMapPieceSetData(new CRPair(0, 0)).matchingTypePrefabs.Count);
			Assert.NotNull(data.defaultFiller);
		}

		[Fact]
		public void TheRoundStartsOnAFullBoardWithoutMatchesTakingALifeAndSaving()
		{
			using PuzzleBoard board = PuzzleBoard.Start();

			Assert.Single(board.Raised<PuzzleRoundStartEvent>());
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.False(board.HasMatch());
			Assert.NotEmpty(board.Puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches());
			Assert.Contains("LostLife", Recorder.CallsOf(board.Lives));
			Assert.Contains("save", Recorder.CallsOf(board.User));
			Assert.Equal(20, board.Puzzle.movesEvent.movesLeft);
		}

		[Fact]
		public void ASwapThatMatchesScoresRefillsTheBoardAndSpendsAMove()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			int nMovesEvents = board.Raised<PuzzleMovesEvent>().Count;
			int nProgressEvents = board.Raised<PuzzleProgressEvent>().Count;

			board.PlayAMatch();

			PuzzleMoveCompleteEvent move = Assert.Single(board.Raised<PuzzleMoveCompleteEvent>());
			Assert.True(board.Raised<PuzzleMovesEvent>().Count > nMovesEvents);
			Assert.True(board.Raised<PuzzleProgressEvent>().Count > nProgressEvents);
			Assert.True(move.chainQualified);
			Assert.True(move.moveTotalScore > 0);
			Assert.Equal(move.moveTotalScore, board.Puzzle.progressEvent.score);
			Assert.Equal(19, board.Puzzle.movesEvent.movesLeft);
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.False(board.HasMatch());
		}

		[Fact]
		public void ASwapWithoutAMatchSwapsBackAndSpendsNoMove()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			MatchThree.CBoardAnalyzer analyzer = board.Puzzle.MatchThree_GetBoardAnalyzer();
			MatchThree.CBoardAnalyzer.CSimpleBoard simpleBoard = board.Puzzle.MatchThree_GetSimpleBoard();
			simpleBoard.Fill(board.Puzzle);
			PuzzlePiece piece = board.Puzzle.allPieces.First(pp =>
			{
				PuzzlePiece right = board.Puzzle.GetPiece(pp.coordinates + CRPair.right);
				return right != null && !analyzer.HasMove(pp.coordinates, right.coordinates, simpleBoard);
			});
			CRPair crPiece = piece.coordinates;
			PuzzlePiece other = board.Puzzle.GetPiece(crPiece + CRPair.right);

			board.Swipe(crPiece, crPiece + CRPair.right);

			Assert.Same(piece, board.Puzzle.GetPiece(crPiece));
			Assert.Same(other, board.Puzzle.GetPiece(crPiece + CRPair.right));
			Assert.Equal(20, board.Puzzle.movesEvent.movesLeft);
			Assert.Empty(board.Raised<PuzzleMoveCompleteEvent>());
		}

		[Fact]
		public void AnIdleBoardHintsAMoveAndABoardWithoutMovesIsShuffled()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			StandIn.RunFrames(200);
			List<PuzzlePiece> hint = (List<PuzzlePiece>)typeof(global::Puzzle).GetField("hintChain", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(board.Puzzle);
			Assert.Equal(2, hint.Count);

			// Pieces laid out so that no swap makes a match.
			for (int row = 0; row < 5; row++)
			{
				for (int col = 0; col < 5; col++)
				{
					GameObject prefab = Resources.Load<GameObject>("Puzzle/Pieces/P" + (1 + (col + 2 * row) % 4));
					board.Puzzle.ReplacePiece(board.Puzzle.GetBoardSpot(col, row), prefab.GetComponent<PuzzlePiece>());
				}
			}
			MatchThree.CBoardAnalyzer analyzer = board.Puzzle.MatchThree_GetBoardAnalyzer();
			board.Puzzle.StartCoroutine(board.Puzzle.MatchThree_crBuildPotentialMoves());
			StandIn.RunFrames(2);
			Assert.Empty(analyzer.GetPotentialMatches());
			StandIn.RunFrames(300);

			Assert.NotEmpty(analyzer.GetPotentialMatches());
			Assert.False(board.HasMatch());
			Assert.Equal(25, board.PiecesOnTheirSpots());
		}

		[Fact]
		public void ReachingTheScoreGoalWinsTheRoundAndRecordsTheStars()
		{
			using PuzzleBoard board = PuzzleBoard.Start("puzzle-board-score");
			ObjectiveManager.TryInitialize();

			for (int i = 0; i < 5 && !board.Puzzle.roundOver; i++)
			{
				board.PlayAMatch();
			}
			// The win popup ends the win flow's stages.
			for (int i = 0; i < 30 && board.Raised<PuzzleRoundOverEvent>().Count == 0; i++)
			{
				ZEventSystem.Raise(new leash.game.winflowcontrol.WinFlowControlEndEvent());
				StandIn.RunFrames(20);
			}

			Assert.True(board.Puzzle.progressEvent.goalAchieved);
			Assert.Single(board.Raised<PuzzleRoundOverEvent>());
			Assert.True(board.Level.Stars >= 1);
			Assert.Equal(board.Puzzle.progressEvent.score, board.Level.Score);
			Assert.Contains("RestoreLive", Recorder.CallsOf(board.Lives));
			Assert.True(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.PostRoundPopup));
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void RunningOutOfMovesOffersMoreMovesAndDecliningLosesTheRound()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			board.Puzzle.movesEvent.AddMoves(1 - board.Puzzle.movesEvent.movesLeft, true);

			board.PlayAMatch();
			StandIn.RunFrames(60);

			Assert.True(board.Puzzle.roundOver);
			Assert.Single(board.Raised<PuzzleOutOfMovesEvent>());
			Assert.True(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.OutOfMoves));
			Assert.Empty(board.Raised<PuzzleRoundOverEvent>());

			// The player declines the offer: the round is lost.
			ZEventSystem.Raise(new UIMessageEvent("OutOfMovesQuit", 0, null));
			StandIn.RunFrames(120);

			PuzzleRoundOverEvent roundOver = Assert.Single(board.Raised<PuzzleRoundOverEvent>());
			Assert.False(board.Puzzle.progressEvent.goalAchieved);
			Assert.Equal(PuzzleProgressEvent.RoundResult.Loss, board.Puzzle.progressEvent.m_RoundResult);
			Assert.True(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.PostGameFail));
			// The life taken at the start is given back at the round's end, then taken for the loss.
			Assert.Equal(new[] { "LostLife", "RestoreLive", "LostLife" }, Recorder.CallsOf(board.Lives).Where(c => c == "LostLife" || c == "RestoreLive").ToArray());
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void PauseThenQuitEndsTheRoundAndReturnsToTheMap()
		{
			using PuzzleBoard board = PuzzleBoard.Start();

			ZEventSystem.Raise(new UIMessageEvent("pause time", 0, null));
			Assert.True(board.Puzzle.IsPaused);
			Assert.Equal(0f, Time.timeScale);
			ZEventSystem.Raise(new UIMessageEvent("unpause time", 0, null));
			Assert.False(board.Puzzle.IsPaused);

			ZEventSystem.Raise(new UIMessageEvent("cancel", 0, null));
			StandIn.RunFrames(5);

			Assert.Single(board.Raised<PuzzleRoundOverEvent>());
			GameRequestStateEvent request = Assert.Single(board.Raised<GameRequestStateEvent>());
			Assert.Equal(eStates.map, request.requestState);
		}

		[Fact]
		public void APowerupFromItsButtonHitsTheTouchedSpotWithoutSpendingAMove()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			PowerupInventoryItem hammer;
			UIPowerupButton button = board.HammerButton(1, out hammer);
			CRPair crTarget = new CRPair(2, 2);
			PuzzlePiece target = board.Puzzle.GetPiece(crTarget);

			button.ButtonPressed();
			StandIn.RunFrames(5);
			Assert.True(board.Puzzle.IsPowerupInProgress);
			board.Tap(crTarget);
			StandIn.RunFrames(300);

			Assert.False(board.Puzzle.IsPowerupInProgress);
			Assert.NotSame(target, board.Puzzle.GetPiece(crTarget));
			Assert.Equal(0, hammer.available);
			Assert.Contains(hammer.getPowerup, board.Puzzle.movesEvent.powerupsUsed);
			Assert.Equal(20, board.Puzzle.movesEvent.movesLeft);
			Assert.Equal(25, board.PiecesOnTheirSpots());
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void TheLevelRecordCountsTheBoardAndItsFillColors()
		{
			using PuzzleBoard board = PuzzleBoard.Start();

			PuzzleLevelInfo info = PuzzleLevelInfo.CreatePuzzleLevelInfo<PuzzleLevelInfo>(board.Puzzle.puzzleLevelData.PuzzleLevel, 0);

			Assert.Equal(20, info.MoveLimit);
			Assert.Equal(5, info.GameboardWidth);
			Assert.Equal(5, info.GameboardHeight);
			Assert.Equal(4, info.NumberOfFillColors);
			Assert.Equal(1000, info.OneStarRequirement);
		}

		// Rules and error paths.

		[Fact]
		public void ATouchOffTheBoardSelectsNothingAndSpendsNoMove()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			Dictionary<BoardSpot, PuzzlePiece> before = board.Pieces();

			board.Swipe(new Vector2(20, 20), new Vector2(20, 300));

			Assert.Equal(0, board.Puzzle.selectedList.Count);
			Assert.Equal(before, board.Pieces());
			Assert.Equal(20, board.Puzzle.movesEvent.movesLeft);
			Assert.Empty(board.Raised<PuzzleMoveCompleteEvent>());
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void APowerupWithNoneLeftIsNotUsed()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			PowerupInventoryItem hammer;
			UIPowerupButton button = board.HammerButton(0, out hammer);
			Dictionary<BoardSpot, PuzzlePiece> before = board.Pieces();

			button.ButtonPressed();
			StandIn.RunFrames(5);
			board.Tap(new CRPair(2, 2));
			StandIn.RunFrames(100);

			Assert.False(board.Puzzle.IsPowerupInProgress);
			Assert.Equal(before, board.Pieces());
			Assert.Empty(board.Puzzle.movesEvent.powerupsUsed);
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void APowerupPressedOnceTheRoundIsOverIsCancelled()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			board.Puzzle.movesEvent.AddMoves(1 - board.Puzzle.movesEvent.movesLeft, true);
			board.PlayAMatch();
			StandIn.RunFrames(60);
			Assert.True(board.Puzzle.roundOver);
			PowerupInventoryItem hammer;
			UIPowerupButton button = board.HammerButton(1, out hammer);

			button.ButtonPressed();
			StandIn.RunFrames(5);

			Assert.Single(board.Raised<CancelPowerupEvent>());
			Assert.False(board.Puzzle.IsPowerupInProgress);
			Assert.Equal(1, hammer.available);
			Assert.Empty(board.BoardErrors());
		}
	}
}
