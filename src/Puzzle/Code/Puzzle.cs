/*
 * Builds and runs the match-three board for a puzzle level, as one part of the Puzzle behaviour.
 * MatchThree_Init creates the work queues and pools, adds the manager components, and gives each
 * manager its own PuzzleNextMoveOperation, recorded in m_pOrderedNextMoveOperationList in creation
 * order. MatchThree_SetupBoard then needs those managers: it builds the BoardSpot grid row by row,
 * fills it from the level's piece data and reshuffles moveable pieces while the analyzer still
 * finds matches, for at most 100 passes. At runtime MatchThree_crPieceSelector takes one queued
 * screen position per frame, checks it with MatchThree_CalcTouchInfo and hands a one- or two-piece
 * selection to FinishMove. Swipes take the same path through crMatchThree_TrySwipeInDirection, and
 * setup and input checks share the same board analyzer and simple board.
 */
#define ENABLE_LOG_ERROR

using EA;
using leash.core.boost;
using leash.core.confighandling;
using leash.core.generated;
using leash.core.logging;
using leash.core.resourcemanager;
using leash.core.subsystems;
using leash.game;
using leash.game.ai;
using leash.game.data;
using leash.game.data.PowerupProbability;
using leash.game.dialogue;
using leash.game.puzzle;
using leash.game.resourcemanager;
using leash.game.scene;
using leash.game.tutorial;
using leash.game.ui;
using leash.game.winflowcontrol;
using MatchThree;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Puzzle : leash.core.behaviour.BaseBehaviour
{
	#region Public Members

    /// <summary>
    /// Result of the last accepted tap or swipe. It is set only after MatchThree_CalcTouchInfo
    /// reports a valid piece, and its m_bValidMove is copied into selectedList.isValidMove when a
    /// second piece is picked.
    /// </summary>
    public Puzzle.STouchInfo m_pLastTouchInfo { get; private set; }

    public bool isCascading
    {
        get;
        set;
    }

    public int m_nNumCascadeMatches
    {
        get;
        private set;
    }

    public PuzzleLevelGameRes puzzleLevelGameRes
    {
        get;
        private set;
    }

    /// <summary>
    /// Chosen once in MatchThree_Init: the level's custom limit when its config sets
    /// m_OverrideCascadeLimit, otherwise the default from the game resource's cascade settings.
    /// </summary>
    public PuzzleLevelGameRes.CascadeLimit cascadeLimit
    {
        get;
        private set;
    }

    public BoardRevealManager m_pBoardRevealManager
    {
        get;
        private set;
    }

    public AITargetingManager m_pAITargetingManager
    {
        get;
        private set;
    }

    public TileIntermittentAddManager m_pTileIntermittentAddManager
    {
        get;
        private set;
    }

    public PieceClimberManager m_pPieceClimberManager
    {
        get;
        private set;
    }

    public PieceTileEaterManager m_pPieceTileEaterManager
    {
        get;
        private set;
    }

    public EvilWallManager m_pEvilWallManager
    {
        get;
        private set;
    }

    public LockWallManager m_pLockWallManager
    {
        get;
        private set;
    }

    public ViperManager m_ViperManager
    {
        get;
        private set;
    }

    /// <summary>
    /// Added only when ObjectiveManager.HasObjectives is true during MatchThree_Init; on levels
    /// without objectives it stays null, so callers must check it first.
    /// </summary>
    public NormanLightManager m_NormanLightManager
    {
        get;
        private set;
    }

    /// <summary>
    /// Fetched with GetComponent rather than added, so it is null unless the component already sits
    /// on this game object.
    /// </summary>
    public leash.game.characterCameo.CharacterCameoController CameoController
    {
        get;
        private set;
    }

    public DebugSpecialPieceReplacer SpecialPieceReplacer
    {
        get;
        private set;
    }

    public DebugObstacleCreator ObstacleCreator
    {
        get;
        private set;
    }

    public leash.game.winflowcontrol.WinFlowController WinFlowController
    {
        get;
        private set;
    }

    /// <summary>
    /// Empty parent object made during board setup and attached under this behaviour's transform.
    /// </summary>
    public GameObject m_pBoardRoot
    {
        get;
        private set;
    }

    public bool SetupComplete
    {
        get;
        private set;
    }

    /// <summary>
    /// A new instance is made on each MatchThree_Init call.
    /// </summary>
    private RandomizedFillHandler FillHandler
    {
        get;
        set;
    }

    public const int kMaxVisibleCells = 9;

    public bool m_bSpotsHit;

	#endregion // Public Members

    private const int kDefaultCloseCallReveals = 2;

    private const int kDefaultCloseCallRevealObstacles = 5;

    private const int kDefaultCloseCallDigging = 2;

    private const int kDefaultCloseCallDiggingObstacles = 5;

    private const int kDefaultCloseCallDrops = 2;

    private const int kDefaultCloseCallDropsToys = 10;

    private const int kDefaultCloseCallScore = 2000;

    private const int kDefaultCloseCallRecipes = 7;

    private const int kDefaultCloseCallRecipeCountMultiplier = 4;

    private const int kDefaultCloseCallSquirrels = 3;

    private const int kNoBasketDistance = 100;

    private const int kOccluderClippingAdjustement = 2;

    private const float kMoveTickPause = 0.1f;

	#region Inspector Members

	[Header("Win Flow Control Switch")]
    public bool m_ForceSkipBonusFlow;

    [Header("Main Members")]
    public Canvas m_canvas;

    public Canvas m_OccluderCanvas;

    public Canvas m_ScrollingOccluderCanvas;

    public GameObject m_BoardStencilContainer;

    public GameObject m_BoardStencilTop;

    public GameObject m_BoardStencilBottom;

    public RectTransform m_ScrollingOccluderContainer;

    public RectTransform m_ScrollingOccluderRectTop;

    public RectTransform m_ScrollingOccluderRectBottom;

    public RectTransform m_ScrollingTeleporterOccluderRectTop;

    public RectTransform m_ScrollingTeleporterOccluderRectBottom;

    public GameObjectPools m_gameObjectManager;

    public Transform m_ObjectManagerObjects;

    [WeakAssetReference]
    public WeakAssetReference m_PuzzleSceneFallback;

    public Vector3 m_PieceOffset;

    public Vector3 m_PieceSpacing;

    public Transform m_PieceDarkenContainer;

    public GameObject m_PieceDarken;

    public GameObject m_PieceReplaceFX;

    public GameObject m_PieceReplaceDoggyFX;

    public GameObject m_EndLevelShimmerFX;

    public int m_FailedInputToFTUE;

    public List<PuzzleFTUESteps> m_FailedInputFTUE;

    public float m_FingerSpeed;

    public float m_HintTime;

    public float m_HintTimeFTUE;

    public AnimationClip m_HintAnimClip;

    public GameObject m_HintPrefab;

    public AnimationClip m_PieceLoopAnimClip;

    public AnimationClip m_CollectibleEffectAnimClip;

    public AnimationClip m_NormalDieAnim;

    public AnimationClip m_DragTargetCollectAnimClip;

    public AnimationClip m_PieceBounceAnimClip;

    public AnimationClip m_PieceBombTargetFloatAnimClip;

    public Transform m_MovesLeftRewardMarker;

    public string m_UnoccludedLayerName;

    public PuzzleScrollForObjective m_ScrollForObjectiveScript;

    public Puzzle.ui m_UI;

    private GameObject m_UIRoundOver;

    private GameObject m_UINoMoreLives;

    private GameObject m_UIPowerupBasket;

    private GameObject m_UIStarterPackOffer;

    private GameObject m_UINextQuestNotificationReminder = null;

    private GameObject m_YummyGummyPopupInstance;

	#endregion // Inspector Members

	#region support Members

	/// <summary>
	/// Screen positions queued for MatchThree_crPieceSelector, which takes at most one per frame.
	/// An entry whose x equals float.MinValue is a marker that plays the hold-select effect instead
	/// of a touch position.
	/// </summary>
	private Queue<Vector2> m_InputQueue;

    /// <summary>
    /// Effect shown while a piece is held; it is destroyed before being replayed and whenever a new
    /// first selection replaces the old one.
    /// </summary>
    private PieceEffect.Instance m_holdSelectEffectInstance;

    private HoldSystem m_HoldInput;

    private Guid m_GameHold;

    private Guid m_ModalHold;

    private bool m_bStartInputWait;

    private List<string> m_sBackButtonFunction;

    private GameObject m_UnoccludedCameraObject;

    private int m_nOnBoardSpotCount;

    private int m_nCurrentBoardSpotFires;

    private bool m_bCanTriggerMovesLeftRewards;

    private bool m_bMatchesDestected;

    private double m_fLastBlockDestroyTime;

    private CBoardAnalyzer m_pBoardAnalyzer;

    private CBoardAnalyzer.CSimpleBoard m_pSimpleBoard;

    private List<CBoardAnalyzer.CMatchBlock> m_pTempMatchBlocks;

    private List<CBoardAnalyzer.CMatchBlock> m_pTryHitSpotsMatchBlocks;

    private Queue<Puzzle.QueuedPiece> m_pPendingPieces;

    private double m_dLastSpecialPieceTrigger;

    private Queue<Puzzle.QueuedPiece> m_pPostCascadePendingPieces;

    private List<Puzzle.NormanLightSpotHit> m_HalfLitSpots = new List<Puzzle.NormanLightSpotHit>();

    private List<Puzzle.DelayedPieceTrigger> m_pDelayedPieces;

    private HashSet<SpecialPiece> m_pActiveSpecialPieceSet = new HashSet<SpecialPiece>();

    private int m_nHitSpotsHolds;

    private ZPool m_pMatchBorders;

    private AIBase m_CurrentAI;

    private ObjectiveManager m_pObjectiveManager;

    private PuzzleStateLogger m_PuzzleStateLogger;

    /// <summary>
    /// Also kept here so the lock wall operation can be reached directly; the same instance also
    /// sits in the ordered list.
    /// </summary>
    private PuzzleNextMoveOperation m_LockWallMoveOperation;

    private bool m_bFillDone;

    /// <summary>
    /// Static, so the one list is shared by every Puzzle instance; the initial capacity of 128 only
    /// avoids early growth.
    /// </summary>
    private static List<int> ms_shuffledPieceIndexes = new List<int>(128);

    private bool m_bBuildingPotentialMoves;

    private int m_nNumBlocksBeingDestroyed;

    private UIScorePop.Pool m_UIScorePopPool;

    private BoardSpot m_pFTUEUsePowerupBoardSpot;

    private List<Transport> m_ConveyorBelts;

    private List<Transport> m_FillSegments;

    private int m_nActiveAnimateToTargetCounter;

    private bool m_DisablePauseMenu;

    private float m_StartTime;

    private PuzzleProgressEvent.RoundResult m_PreRetryRoundResult;

    private PuzzleRandomNumberSequence m_pPuzzleRandomNumberSequence;

    /// <summary>
    /// Filled only by CreateAddNextMoveOperation, so its order is the attach order in
    /// MatchThree_Init: climbers, tile eaters, evil walls, intermittent adds, lock walls, vipers,
    /// then objectives and the light manager when objectives exist.
    /// </summary>
    private List<PuzzleNextMoveOperation> m_pOrderedNextMoveOperationList = new List<PuzzleNextMoveOperation>();

    private bool m_IsPuzzleRoundInProgress;

    private bool m_IsRoundFinal;

    private bool bSim;

    private bool bSimStarted;

    private List<Puzzle.PendingEvilWall> m_PendingEvilWalls = new List<Puzzle.PendingEvilWall>();

    private ZEventBank m_EventBank;

    private string m_sStarterPackProductIdentifier;

    private static float ms_fOutOfMovesChoiceWaitTime = 1f;

    private PowerupPresentation m_pSelectPresentation;

    private bool m_PowerupInProgress;

    private bool m_RetractPowerupInProgress;

    private readonly string[] m_impulsePurchases = new string[] { "moremoves" };

    private bool m_bResume;

    private bool m_bPaused;

    private GameObject m_PauseMenuDialog;

    private int m_nBoardSpotHits;

    private int m_nPuzzlePieceHits;

    private bool m_bSideFillDir;

    private List<BoardSpot> m_actives = new List<BoardSpot>();

    private List<BoardSpot> m_activesRev = new List<BoardSpot>();

    private Stack<BoardSpot> m_fillStack = new Stack<BoardSpot>();

    private float m_fInputStartTime;

    /// <summary>
    /// Indexed by a gesture value to get a swipe direction: indices 2 to 5 give top, bottom, left
    /// and right, and indices 0, 1 and 6 give notAdjacent.
    /// </summary>
    private static CRPair.eRelatives[] m_GestureToDir = new CRPair.eRelatives[]
    {
        CRPair.eRelatives.notAdjacent,
        CRPair.eRelatives.notAdjacent,
        CRPair.eRelatives.top,
        CRPair.eRelatives.bottom,
        CRPair.eRelatives.left,
        CRPair.eRelatives.right,
        CRPair.eRelatives.notAdjacent
    };

    private float m_fHintTime;

    private List<PuzzlePiece> hintChain;

    private List<GameObject> m_HintGameObjects = new List<GameObject>();

    private bool m_bFinishingMove;

    private int m_nFailedInputCount;

    private Dictionary<Transform, PuzzlePiece> m_HiddenDoggyBags;

    private Queue<PuzzlePieceMod> m_PostMoveQueue = new Queue<PuzzlePieceMod>();

    private double m_dLastPostMoveQueueUse;

    private GameObject m_UIFTUE;

    private GameObject m_ftuePopupInstance;

	#endregion // Support Members

    private static readonly leash.core.logging.LogEmitter s_Log = new leash.core.logging.LogEmitter(leash.core.logging.LogGroups.Game, "Puzzle");

    /// <summary>
    /// Must run before MatchThree_SetupBoard, because setup calls into the viper and board reveal
    /// managers that are created here.
    /// </summary>
    private void MatchThree_Init()
    {
		FillHandler = new RandomizedFillHandler();
		
		// The swap starts as zero-to-zero, so no pair of cells is marked before the first move.
		SwapInfo = new MatchThree.CSwapInfo(CRPair.zero, CRPair.zero);
        // Match border objects are pooled under m_ObjectManagerObjects, using the border prefab
        // from the level set.
        m_pMatchBorders = new ZPool(SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().levelSetPrefabs.m_MatchBorder, m_ObjectManagerObjects.transform, 0, false);
        // These collections are sized ahead of time (32 match blocks, 64 queued or delayed
        // pieces), so common turns do not grow them.
        m_pTempMatchBlocks = new List<MatchThree.CBoardAnalyzer.CMatchBlock>(32);
        m_pTryHitSpotsMatchBlocks = new List<MatchThree.CBoardAnalyzer.CMatchBlock>(32);
        m_pPendingPieces = new Queue<QueuedPiece>(64);
        m_pPostCascadePendingPieces = new Queue<QueuedPiece>(64);
        m_pDelayedPieces = new List<DelayedPieceTrigger>(64);
        // The state logger exists only when this config flag is true (default false);
        // MatchThree_Deinit shuts it down.
        if (Config.getValue<bool>("LogglyPuzzleState", false))
        {
            m_PuzzleStateLogger = new PuzzleStateLogger();
        }
        puzzleLevelGameRes = puzzleLevelData.PuzzleLevelGameRes;
        if (@get.puzzleLevelData.PuzzleLevel.m_CustomConfig.m_OverrideCascadeLimit)
        {
            cascadeLimit = puzzleLevelData.PuzzleLevel.m_CustomConfig.m_CascadeLimit;
        }
        else
        {
            cascadeLimit = puzzleLevelGameRes.m_CascadeSettings.m_DefaultLimit;
        }
        m_pObjectiveManager = base.gameObject.AddComponent<ObjectiveManager>();
        m_pBoardRevealManager = base.gameObject.AddComponent<BoardRevealManager>();
        m_pAITargetingManager = base.gameObject.AddComponent<AITargetingManager>();
        // The objectives are set up here, before HasObjectives is read further down.
        m_pObjectiveManager.Setup(puzzleLevelData.PuzzleLevel.m_Objectives);
        m_pTileIntermittentAddManager = base.gameObject.AddComponent<TileIntermittentAddManager>();
        m_pPieceClimberManager = base.gameObject.AddComponent<PieceClimberManager>();
        m_pPieceTileEaterManager = base.gameObject.AddComponent<PieceTileEaterManager>();
        m_pEvilWallManager = base.gameObject.AddComponent<EvilWallManager>();
        m_pLockWallManager = base.gameObject.AddComponent<LockWallManager>();
        m_ViperManager = base.gameObject.AddComponent<ViperManager>();
        SpecialPieceReplacer = base.gameObject.AddComponent<DebugSpecialPieceReplacer>();
        ObstacleCreator = base.gameObject.AddComponent<DebugObstacleCreator>();
        CameoController = base.gameObject.GetComponent<leash.game.characterCameo.CharacterCameoController>();
        WinFlowController = base.gameObject.GetComponent<leash.game.winflowcontrol.WinFlowController>();
        // Each call makes a separate operation and appends it to the ordered list, so changing the
        // order of these lines changes the order of the list.
        m_pPieceClimberManager.AttachNextMoveOperation(CreateAddNextMoveOperation());
        m_pPieceTileEaterManager.AttachNextMoveOperation(CreateAddNextMoveOperation());
        m_pEvilWallManager.AttachNextMoveOperation(CreateAddNextMoveOperation());
        m_pTileIntermittentAddManager.AttachNextMoveOperation(CreateAddNextMoveOperation());
        m_LockWallMoveOperation = CreateAddNextMoveOperation();
        m_pLockWallManager.AttachNextMoveOperation(m_LockWallMoveOperation);
        m_ViperManager.AttachNextMoveOperation(CreateAddNextMoveOperation());
        ObjectiveManager objectiveManager = ObjectiveManager.@get;
        // The objective manager and the light manager get operations only on levels with
        // objectives, so they come last in the ordered list.
        if (ObjectiveManager.HasObjectives)
        {
            objectiveManager.AttachNextMoveOperation(CreateAddNextMoveOperation());
            m_NormanLightManager = base.gameObject.AddComponent<NormanLightManager>();
            m_NormanLightManager.AttachNextMoveOperation(CreateAddNextMoveOperation());
        }
        InitPathing();
    }

    /// <summary>
    /// Every call appends a new, distinct instance. Nothing removes entries, so the list grows by
    /// one per attach and keeps call order.
    /// </summary>
    private PuzzleNextMoveOperation CreateAddNextMoveOperation()
    {
        PuzzleNextMoveOperation result = new PuzzleNextMoveOperation();
        m_pOrderedNextMoveOperationList.Add(result);
        return result;
    }

    /// <summary>
    /// Only the logger needs teardown here; the field is set to null afterwards, so a second call
    /// does nothing.
    /// </summary>
    private void MatchThree_Deinit()
    {
        if (m_PuzzleStateLogger != null)
        {
            m_PuzzleStateLogger.Shutdown();
            m_PuzzleStateLogger = null;
        }
    }

    /// <summary>
    /// Two passes over the grid: the first creates every BoardSpot and BoardCell from map data and
    /// blocker overrides, and the second picks the actual fill prefab and makes the piece. The
    /// shuffle loop and the feature builders then run, and SetupComplete is set last.
    /// </summary>
    private void MatchThree_SetupBoard()
    {
        if ((UnityEngine.Object)@get == (UnityEngine.Object)null)
        {
        }
        else
        {
            SetupComplete = false;
            m_pBoardAnalyzer = new CBoardAnalyzer(rows, cols, this);
            m_pBoardRoot = new GameObject("BoardRoot");
            m_pBoardRoot.transform.parent = gameObject.transform;
            // Both lists hold one entry per cell; for example a 9 by 9 level gives 81 spots and 81
            // cells.
            int count = cols * rows;
            board = new List<BoardSpot>(count);
            boardCells = new List<BoardCell>(count);
            // The override map is read with a flat row-major index, which matches the order the
            // loops below add spots to board.
            PuzzleLevel.CellMods[] blockerData = puzzleLevelData.PuzzleLevel.BuildCellOverrideMap();
            CRPair cr = CRPair.zero;
            // Row-major order: the cell at (row, col) lands at board index row * cols + col. For
            // example, with cols = 9, row 2 col 3 gives 2 * 9 + 3 = 21, the same index used for
            // the blocker.
            for (cr.row = 0; cr.row < rows; cr.row = cr.row + 1)
            {
                for (cr.col = 0; cr.col < cols; cr.col = cr.col + 1)
                {
                    PieceSetData mapPieceSetData = puzzleLevelData.GetMapPieceSetData(cr);
                    PuzzlePiece puzzlePiece = null;
                    CommonLevelSetRes.ePrefabTypes prefabType = CommonLevelSetRes.ePrefabTypes.Invalid;
                    // With no next prefab in the piece set, the spot keeps a null piece and the
                    // Invalid prefab type.
                    PiecePrefabInfo next = mapPieceSetData.next;
                    if (next != null)
                    {
                        puzzlePiece = next.m_pPuzzlePiece;
                        prefabType = next.m_ePrefabType;
                    }
                    BoardModsAndPiece boardModsAndPiece = new BoardModsAndPiece(puzzlePiece, prefabType, mapPieceSetData);
                    s_Log.Assert(boardModsAndPiece != null, "MatchThree_SetupBoard", "Undefined map piece, can't build initial map: {0}" + cr.print);
                    PuzzleLevel.CellMods blocker = null;
                    int cellIndex = cr.row * cols + cr.col;
                    // An index past the end of the override map leaves blocker null, so a shorter
                    // map just gives no blocker to the remaining cells.
                    if (cellIndex >= 0 && cellIndex < blockerData.Length)
                    {
                        blocker = blockerData[cellIndex];
                    }
                    BoardSpot boardSpot = new BoardSpot(cr, boardModsAndPiece, blocker);
                    if (boardSpot.hasBlocker)
                    {
                        // Spots with a blocker are also kept in a separate list, in addition to
                        // the full board list.
                        m_pBlockedBoardSpots.Add(boardSpot);
                    }
                    board.Add(boardSpot);
                    boardCells.Add(boardSpot.boardCell);
                }
            }
            m_pBoardAnalyzer = new CBoardAnalyzer(rows, cols, this);
            // The simple board is a snapshot that the analyzer works on; BuildInitialBoard
            // prepares it before any fill prefab is chosen.
            m_pSimpleBoard = m_pBoardAnalyzer.CreateSimpleBoard();
            CBoardAnalyzer boardAnalyzer = MatchThree_GetBoardAnalyzer();
            CBoardAnalyzer.CSimpleBoard sboard = m_pSimpleBoard;
            boardAnalyzer.BuildInitialBoard(sboard, true);
            for (cr.row = 0; cr.row < rows; cr.row = cr.row + 1)
            {
                for (cr.col = 0; cr.col < cols; cr.col = cr.col + 1)
                {
                    PieceSetData fillPieceSetData = puzzleLevelData.GetMapPieceSetData(cr);
                    // Second pass using the setup match builder. When it returns null, the spot
                    // keeps the prefab chosen from map data in the first pass.
                    PiecePrefabInfo piecePrefabInfo = MatchThree_SelectPrefabForFill(cr, fillPieceSetData, sboard, PuzzleLevel.MatchBuilder.eTypes.setup, true, true);
                    BoardSpot fillBoardSpot = GetBoardSpot(cr);
                    BoardModsAndPiece bmp = fillBoardSpot.bmp;
                    if (piecePrefabInfo != null)
                    {
                        bmp.puzzlePiece = piecePrefabInfo.m_pPuzzlePiece;
                        bmp.m_ePrefabType = piecePrefabInfo.m_ePrefabType;
                    }
                    PuzzlePiece madePiece = MakePiece(cr, bmp);
                    // The snapshot and spans are updated right after each piece is made, so the
                    // choice for the next cell reads a board that already includes this one.
                    sboard.UpdateSpot(cr, this);
                    boardAnalyzer.UpdateSpans(cr, sboard);
                    if (madePiece != null)
                    {
                        PieceAITargeter aiTargeter = madePiece.gameObject.GetComponentInChildren<PieceAITargeter>();
                        if (aiTargeter != null)
                        {
                            // Pieces placed during setup skip their AI targeter intro.
                            aiTargeter.SetToSkipIntro();
                        }
                    }
                }
            }
            // Runs at most 100 passes. If matches still exist after the last one, setup carries on
            // with the board as it stands.
            bool hasMatches = boardAnalyzer.CalcHasMatches(sboard);
            for (int attemptsLeft = 100; hasMatches && attemptsLeft > 0; attemptsLeft--)
            {
                // Candidates are moveable, matching-type pieces whose map piece set offers more
                // than one matching prefab. The query is deferred, so each enumeration below runs
                // the filter again over allPieces.
                IEnumerable<PuzzlePiece> shufflePieces = from app in allPieces
                                                      where app.boardSpot.moveable && app.IsMatchingType && puzzleLevelData.GetMapPieceSetData(app.coordinates).matchingTypePrefabs.Count > 1
                                                      select app;
                SavePieceMods(shufflePieces);
                // The pieces are moved only among their own positions, so the count of each piece
                // type on the board does not change.
                IEnumerable<CRPair> pieceCoordinates = shufflePieces.Select((PuzzlePiece pp) => pp.coordinates);
                List<CRPair> targets = pieceCoordinates.ToList();
                AIUtils.Shuffle(targets, null);
                int targetIndex = 0;
                foreach (PuzzlePiece piece in shufflePieces)
                {
                    // Pairs each piece with a shuffled coordinate in enumeration order. For
                    // example, pieces at A, B and C with targets shuffled to C, A, B move A to C,
                    // B to A and C to B.
                    piece.SwapTo(targets[targetIndex++]);
                }
                foreach (PuzzlePiece movedPiece in shufflePieces)
                {
                    // Transforms are set only after every swap is done, then the coordinates are
                    // read back from the local position so both agree.
                    movedPiece.SetTransform();
                    movedPiece.SetCRFromLocal();
                }
                // The snapshot is refreshed from the live pieces before the analyzer checks again
                // for matches.
                sboard.Fill(this);
                boardAnalyzer.BuildInitialBoard(sboard, true);
                hasMatches = boardAnalyzer.CalcHasMatches(sboard);
            }
            // These builders run after the shuffle, once the pieces have their final positions.
            IceBlock.BuildAll(puzzleLevelData.PuzzleLevel.m_IceBlocks);
            ScoreZone.BuildAll(puzzleLevelData.PuzzleLevel.m_ScoreModZones);
            m_ViperManager.Initilize(puzzleLevelData.PuzzleLevel.m_ViperData);
            m_pBoardRevealManager.BuildAll();
            BuildZonedTileReplacements();
            Prefabber.Build(puzzleLevelData.PuzzleLevelSetRes.Background, base.transform, true);
            BuildTransports();
            BuildBoardCellRelatives();
            SetupComplete = true;
        }
    }

    /// <summary>
    /// Returns the analyzer made during board setup; it is null before MatchThree_SetupBoard has
    /// run.
    /// </summary>
    public CBoardAnalyzer MatchThree_GetBoardAnalyzer()
    {
        return m_pBoardAnalyzer;
    }

    public CBoardAnalyzer.CSimpleBoard MatchThree_GetSimpleBoard()
    {
        return m_pSimpleBoard;
    }

    /// <summary>
    /// Never ends; each loop waits one frame. While the round is over, input is held or the quit
    /// flag is set, it hides the hint and re-arms the hint timer. Otherwise it shuffles if needed,
    /// shows a hint once the timer passes outside an FTUE, repeats the select effect, and then
    /// handles at most one queued input.
    /// </summary>
    private System.Collections.IEnumerator MatchThree_crPieceSelector()
    {
        while (true)
        {
            yield return null;
            if (roundOver || m_HoldInput.isHeld || progressEvent.quitFail)
            {
                HintEnable(false);
                EnableHintStart(true);
            }
            else
            {
                if (MatchThree_NeedsShuffle())
                {
                    // Input stays held for the whole shuffle coroutine and is released with the
                    // same handle afterwards.
                    Guid h = HoldInput();
                    yield return base.StartCoroutine(MatchThree_crShuffle());
                    EnableInput(h);
                }
                if (m_fHintTime < Time.time && !activeFTUE)
                {
                    bool bSuccess = SetHint();
                    if (bSuccess)
                    {
                        EnableHintStart(false);
                    }
                }
                // The select effect repeats only for a single selected piece, and only when the
                // effect exists, repeats, and its repeat time has passed.
                bool bExistsAndRepeats = m_UI.m_SelectPieceEffect != null && m_UI.m_SelectPieceEffect.m_DoesRepeat;
                if (selectedList.Count == 1)
                {
                    if (bExistsAndRepeats && m_UI.m_SelectPieceEffect.RepeatTime < Time.time)
                    {
                        m_UI.m_SelectPieceEffect.PlayPieceEffect(selectedList.first, null);
                    }
                }
                if (m_InputQueue.Count == 0)
                {
                    continue;
                }
                Vector2 vPos = m_InputQueue.Dequeue();
                // A hold marker on a single selection replays the hold effect. If the piece's
                // special settings have m_TapToActivate, it finishes the move with that one piece.
                if (vPos.x == float.MinValue)
                {
                    if (selectedList.Count == 1)
                    {
                        m_holdSelectEffectInstance.Destroy();
                        m_UI.m_HoldSelectPieceEffect.PlayPieceEffect(selectedList.first, m_holdSelectEffectInstance);
                        PuzzlePiece ppPiece = selectedList.first;
                        PuzzlePieceMod ppm = ppPiece.specialPieceLogicMod;
                        if ((UnityEngine.Object)ppm != (UnityEngine.Object)null)
                        {
                            PuzzlePieceMod.eTypes eType = ppm.m_Type;
                            PuzzleLevelGameRes.SpecialPieceSettings pieceSettings = puzzleLevelGameRes.m_SpecialPieceInfo.GetSettings(eType);
                            if (pieceSettings != null && pieceSettings.m_TapToActivate)
                            {
                                yield return base.StartCoroutine(FinishMove(false));
                            }
                        }
                    }
                    // Leftover queued positions are dropped, so taps made during the hold or move
                    // are not replayed afterwards.
                    m_InputQueue.Clear();
                    continue;
                }
                // The screen position, offset by vCamDepth, goes through the scene camera into
                // world space and then into this transform's local space before it is mapped to a
                // cell.
                Vector2 vLocalPos = (Vector2)base.transform.InverseTransformPoint(ZEnvironment.@get.m_SceneCamera.ScreenToWorldPoint(vCamDepth + (Vector3)vPos));
                CRPair cr = LocalPosToCR(vLocalPos);
                ZEventSystem.Raise(new CellSelectionEvent(cr));
                // While a popup is showing, bsLastTouched is not updated and keeps the spot from
                // the earlier touch.
                if (!UIPopupManager.Instance.IsPopupShowing())
                {
                    bsLastTouched = GetBoardSpot(cr);
                }
                // A touch with no spot clears both the queue and the selection.
                if (bsLastTouched == null)
                {
                    m_InputQueue.Clear();
                    selectedList.Clear();
                    continue;
                }
                PuzzlePiece p = bsLastTouched.puzzlePiece;
                Puzzle.STouchInfo pTouchInfo;
                MatchThree_CalcTouchInfo(p, selectedList.first, out pTouchInfo);
                if (!pTouchInfo.m_bValidPiece)
                {
                    m_InputQueue.Clear();
                    continue;
                }
                // Tapping the selected piece again, a non-adjacent piece or a diagonal one reports
                // m_bFirst, which clears the selection here, so the tapped piece becomes the new
                // first pick.
                if (pTouchInfo.m_bFirst && selectedList.Count > 0)
                {
                    selectedList.Clear();
                    m_holdSelectEffectInstance.Destroy();
                }
                m_pLastTouchInfo = pTouchInfo;
                bool bFirstPiece = (UnityEngine.Object)selectedList.first == (UnityEngine.Object)null;
                bool bUpdateFirstPiece = !bFirstPiece && (UnityEngine.Object)selectedList.first == (UnityEngine.Object)p;
                bool bSecondPiece = !bUpdateFirstPiece;
                if (bFirstPiece)
                {
                    selectedList.startTouchPos = vLocalPos;
                    selectedList.Add(p);
                    ZEventSystem.Raise(new PieceSelectionEvent(PieceSelectionEvent.EType.selected, p));
                    m_UI.m_SelectPieceEffect.PlayPieceEffect(p, null);
                }
                else if (bUpdateFirstPiece)
                {
                    yield return base.StartCoroutine(FinishMove(false));
                    m_InputQueue.Clear();
                }
                else if (bSecondPiece)
                {
                    selectedList.Add(p);
                    selectedList.isValidMove = m_pLastTouchInfo.m_bValidMove;
                    yield return base.StartCoroutine(FinishMove(false));
                    m_InputQueue.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Starts the swipe coroutine and returns without waiting for it.
    /// </summary>
    private void MatchThree_TrySwipeInDirection(CRPair.eRelatives eDir)
    {
        StartCoroutine(crMatchThree_TrySwipeInDirection(eDir));
    }

    /// <summary>
    /// Moves the first selected piece toward its neighbour in eDir. A missing spot or a
    /// non-selectable neighbour ends the swipe and leaves the selection as it was, whereas a bad
    /// tap clears the queue.
    /// </summary>
    private IEnumerator crMatchThree_TrySwipeInDirection(CRPair.eRelatives eDir)
    {
        PuzzlePiece ppFirst = selectedList.first;
        if ((UnityEngine.Object)ppFirst != (UnityEngine.Object)null)
        {
            CRPair crTo = ppFirst.coordinates + CRPair.GetRelative(eDir);
            BoardSpot bsInDirection = GetBoardSpot(crTo);
            if (bsInDirection == null)
            {
                yield break;
            }
            PuzzlePiece ppInDirection = bsInDirection.puzzlePiece;
            Puzzle.STouchInfo pTouchInfoInDirection = default(STouchInfo);
            MatchThree_CalcTouchInfo(ppInDirection, selectedList.first, out pTouchInfoInDirection);
            if (pTouchInfoInDirection.m_bValidPiece)
            {
                m_pLastTouchInfo = pTouchInfoInDirection;
                selectedList.Add(ppInDirection);
                selectedList.isValidMove = pTouchInfoInDirection.m_bValidMove;
                yield return StartCoroutine(FinishMove(false));
                m_InputQueue.Clear();
            }
        }
    }

    /// <summary>
    /// Checks, in order: a null or unselectable piece gives all flags false. With no first piece,
    /// the same piece, a non-adjacent piece or a diagonal one, the result is a valid first pick.
    /// Otherwise the pair is adjacent and gets its move flags from the merge rules, free chaining
    /// or the analyzer.
    /// </summary>
    private void MatchThree_CalcTouchInfo(PuzzlePiece pTest, PuzzlePiece pFirst, out STouchInfo pTouchInfo)
    {
        pTouchInfo = new Puzzle.STouchInfo(false, false, false, false);
        if ((UnityEngine.Object)pTest == (UnityEngine.Object)null || !pTest.IsSelectable)
        {
            return;
        }
        if ((UnityEngine.Object)pFirst == (UnityEngine.Object)null)
        {
            pTouchInfo.m_bValidPiece = true;
            pTouchInfo.m_bFirst = true;
            return;
        }
        if ((UnityEngine.Object)pTest == (UnityEngine.Object)pFirst)
        {
            pTouchInfo.m_bValidPiece = true;
            pTouchInfo.m_bFirst = true;
            return;
        }
        CRPair coordinates = pTest.coordinates;
        if (!coordinates.IsAdjacent(pFirst.coordinates))
        {
            pTouchInfo.m_bValidPiece = true;
            pTouchInfo.m_bFirst = true;
            return;
        }
        if (pTest.coordinates.IsOnDiagonal(pFirst.coordinates))
        {
            pTouchInfo.m_bValidPiece = true;
            pTouchInfo.m_bFirst = true;
            return;
        }
        pTouchInfo.m_bValidPiece = true;
        // A pair is a merge candidate when either piece is match-all, or when both are combo
        // pieces.
        bool bMergeCandidate = pTest.IsMatchAllPiece || pFirst.IsMatchAllPiece || (pTest.IsComboPiece && pFirst.IsComboPiece);
        if (bMergeCandidate)
        {
            PuzzlePiece.eMatchingTypes testMatchingType = pTest.m_MatchingType;
            PuzzlePiece.eMatchingTypes firstMatchingType = pFirst.m_MatchingType;
            // Both pieces have a matching type: the pair is a valid merge and returns at once.
            if (testMatchingType != PuzzlePiece.eMatchingTypes.nonmatching && firstMatchingType != PuzzlePiece.eMatchingTypes.nonmatching)
            {
                pTouchInfo.m_bValidMove = true;
                pTouchInfo.m_bMergeMove = true;
                return;
            }
            // A match-all piece makes a merge even with a nonmatching partner, but this case falls
            // through, so the free-chaining or analyzer step below can replace m_bValidMove.
            if (pTest.IsMatchAllPiece || pFirst.IsMatchAllPiece)
            {
                pTouchInfo.m_bValidMove = true;
                pTouchInfo.m_bMergeMove = true;
            }
        }
        // With free chaining, every orthogonal adjacent pair is a valid move; the merge flag is
        // cleared when either piece is nonmatching.
        if (@get.freeChaining)
        {
            if (pTest.m_MatchingType == PuzzlePiece.eMatchingTypes.nonmatching || pFirst.m_MatchingType == PuzzlePiece.eMatchingTypes.nonmatching)
            {
                pTouchInfo.m_bMergeMove = false;
            }
            pTouchInfo.m_bValidMove = true;
            return;
        }
        CBoardAnalyzer pBoardAnalyzer = MatchThree_GetBoardAnalyzer();
        CBoardAnalyzer.CSimpleBoard sboard = MatchThree_GetSimpleBoard();
        // The snapshot is refreshed from the live board before HasMove, so the analyzer tests the
        // swap against current pieces.
        sboard.Fill(this);
        pTouchInfo.m_bValidMove = pBoardAnalyzer.HasMove(pFirst.coordinates, pTest.coordinates, sboard);
    }

	#region Pathing

    public const int MAX_PATHING_NODES = 96;

    private Stack<Node> m_nodePool;

    private Stack<Node> m_usedNodes;

    private SortedList<Node, Node> m_openList;

    private Dictionary<BoardSpot, Node> m_boardSpotToNode;

    /// <summary>
    /// Shifts 0.1 units toward negative z, with no change in x or y.
    /// </summary>
    private static readonly Vector3 kTeleporterOffset = new Vector3(0f, 0f, -0.1f);

    #endregion // Pathing

    private bool m_IgnoreSpecialPieceEffectsOnLevelLoad = false;
}
