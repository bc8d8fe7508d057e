/*
 * Runs one match-three puzzle round as a Unity behaviour: it sets up shared board state in Awake,
 * loads the level scene in Start, and starts play once that scene is built. Board queries over the
 * shared `board` and `allPieces` collections answer close-call, obstacle, dropper and
 * potential-match questions for other systems. A simulation coroutine can drive the same input
 * path with an AI solver, using the round-over popups to move on to the next round. Application
 * pause and quit handlers keep a pending round-end analytics payload in user keys, and debug-menu
 * actions force round outcomes through the normal finalize and popup calls.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using com.ea.pets.model;
using com.ea.pets.model.constants;
using com.ea.pets.model.Dictionary;
using leash;
using leash.core;
using leash.core.anim;
using leash.core.animation;
using leash.core.asset;
using leash.core.behaviour;
using leash.core.config;
using leash.core.content;
using leash.core.executor;
using leash.core.lib;
using leash.core.logging;
using leash.core.math;
using leash.core.restart;
using leash.core.subsystems;
using leash.core.ui;
using leash.core.ui.animation;
using leash.core.value;
using leash.game;
using leash.game.ai;
using leash.game.ai.AICommon;
using leash.game.ai.PuzzleAI;
using leash.game.cheats;
using leash.game.content;
using leash.game.definition;
using leash.game.dynamicDifficulty;
using leash.game.dynamicDifficulty.puzzle;
using leash.game.dynamicDifficulty.puzzle.puzzleGoals;
using leash.game.generator.board;
using leash.game.holder;
using leash.game.hud;
using leash.game.iap;
using leash.game.iap.product;
using leash.game.instruction;
using leash.game.logging;
using leash.game.logging.analysis;
using leash.game.matching;
using leash.game.metric.marketing;
using leash.game.model.erc.puzzle;
using leash.game.myworld;
using leash.game.progress;
using leash.game.puzzle;
using leash.game.quests;
using leash.game.state;
using leash.game.story;
using leash.game.strategy;
using leash.game.test;
using leash.game.ui;
using leash.game.ui.puzzle;
using leash.game.ui.toggles;
using leash.game.util.extentions;
using leash.game.widgets;
using pbuf = com.ea.pets.model.Serializer;

public partial class Puzzle : BaseBehaviour
{
	/// <summary>
	/// Accumulated in Update from scaled frame time; the post-move queue compares it against
	/// m_dLastPostMoveQueueUse to space out queued special-piece runs.
	/// </summary>
	public double puzzleTime { get; set; }

	/// <summary>
	/// Runs at most one queued special-piece entry per call, and never more than one per 0.2 s of
	/// puzzleTime. For example, if the last entry ran at 5.0 and puzzleTime is 5.1, nothing is
	/// dequeued and only the trailing crPostMoveChecker runs.
	/// </summary>
	private IEnumerator MatchThree_crProcessPostMoveQueue() {
		if (m_PostMoveQueue.Count > 0) {
			// Set whenever entries are waiting, even when the time gate below skips dequeuing.
			m_bSpotsHit = true;

			// HACK -- extra serialization to make multi-special combinations work
			if (puzzleTime > m_dLastPostMoveQueueUse + 0.2f) {
				m_dLastPostMoveQueueUse = puzzleTime;
				// The checker runs before the dequeue, so board changes from the previous entry
				// settle before the next entry starts.
				yield return StartCoroutine (crPostMoveChecker());

				PuzzlePieceMod ppm = m_PostMoveQueue.Dequeue();
				if (ppm != null) {
					s_Log.Assert(ppm.specialPieceLogic != null, "MatchThree_crProcessPostMoveQueue", "Null SPL: {0}", ppm.name);
					yield return StartCoroutine(crSPL(ppm, false, false));
				}
			}
		}
		// Runs on every call, including an empty queue, so post-move checks happen even when
		// nothing was dequeued.
		yield return StartCoroutine (crPostMoveChecker());
	}

	// Replace tiles inside of ZoneTiles based on what's set in the level file
	private void BuildZonedTileReplacements() {
		// A level with no replace layouts leaves the board as generated.
		if (puzzleLevelData.PuzzleLevel.m_TileReplaceLayouts.Count <= 0)
			return;
		// One layout is picked at random from the level's layouts. Every extent entry in that
		// layout is then applied, and each entry replaces at most one spot.
		PuzzleLevel.TileReplaceLayout layout = AIUtils.RandomElement(puzzleLevelData.PuzzleLevel.m_TileReplaceLayouts, PuzzleRandomNumberSequence.Get());
		if (layout.m_DataList.Count <= 0)
			return;

		// Spots already replaced by an earlier entry in this layout, so two entries can never land
		// on the same spot.
		HashSet<BoardSpot> usedSpots = new HashSet<BoardSpot>();
		List<BoardSpot> candidateSpots = new List<BoardSpot>();

		for (int d = 0; d < layout.m_DataList.Count; ++d) {
			PuzzleLevel.TileReplaceExtentData data = layout.m_DataList[d];
			PieceSetData pieceSetData = puzzleLevelData.GetPieceSetData(data.m_ID);
			// An entry whose piece set ID does not resolve is skipped, and the remaining entries
			// still run.
			if (pieceSetData == null)
				continue;

			CRPair min = new CRPair(data.m_BoardExtent1);
			CRPair max = new CRPair(data.m_BoardExtent2);
			// The two extents are combined with Min and Max so the loops get lower and upper
			// bounds whatever order the corners were authored in. For example, corners (col 4, row
			// 2) and (col 1, row 5) scan cols 1–4 and rows 2–5.
			CRPair range_min = min.Min(max);
			CRPair range_max = min.Max(max);

			candidateSpots.Clear();
			for (int row = range_min.row; row <= range_max.row; ++row) {
				for (int col = range_min.col; col <= range_max.col; ++col) {
					BoardSpot spot = GetBoardSpot(new CRPair(col, row));
					if (spot == null)
						continue;
					// A spot is a candidate only if it exists, is on the board, is moveable, holds
					// an available piece or no piece, and does not already hold a piece from the
					// target set.
					if (spot.offBoard)
						continue;
					if (!spot.moveable)
						continue;

					PuzzlePiece piece = spot.puzzlePiece;
					if (piece != null) {
						if (!piece.IsAvailable)
							continue;
						if (piece.psd != null && piece.psd.pieceSetBase != null && piece.psd.pieceSetBase.m_ID == data.m_ID)
							continue;
					}

					if (usedSpots.Contains(spot))
						continue;

					candidateSpots.Add(spot);
				}
			}

			// If no spot in the extent qualifies, that entry does nothing.
			if (candidateSpots.Count <= 0)
				continue;
			BoardSpot replaceTarget = AIUtils.RandomElement(candidateSpots, PuzzleRandomNumberSequence.Get());
			// `next` supplies the prefab, prefab type and piece set used to build the replacement.
			PiecePrefabInfo pieceInfo = pieceSetData.next;
			BoardModsAndPiece boardInfo = new BoardModsAndPiece(pieceInfo.m_pPuzzlePiece, pieceInfo.m_ePrefabType, pieceSetData);

			// The spot is recorded before ReplacePiece so later entries exclude it.
			usedSpots.Add(replaceTarget);
			ReplacePiece(replaceTarget, boardInfo);
		}
	}

	private AIBase CreateAIBrain()
	{
		// Weights loaded by the simulation setup take priority. Otherwise the default weights from
		// the AIWeightBank config asset are used.
		AIWeights pWeights = TestSetup.SimSetup.CurrentLoadedWeights;
		if(pWeights == null)
			pWeights = ConfigAsset<AIWeightBank>.Instance.GetDefaultAIWeights();

		return new AIPuzzleSolver(pWeights);
	}

	IEnumerator MatchThree_crSim() {
		bSimStarted = true;

		// Converts simulation speed into a wait multiplier. At speed 4 every delay below is scaled
		// by 0.25, and a speed of 0 or less keeps the unscaled delays.
		float speedMod = TestSetup.SimSetup.m_SimulationSpeed > 0.0f ? (1.0f / TestSetup.SimSetup.m_SimulationSpeed) : 1.0f;
		yield return new WaitForSeconds(speedMod); // give time for prev scene to unload

		// Registered once for the coroutine; OnSimComplete removes it after the first round-over
		// event.
		m_EventBank.Add(ZEventBank.Listener<PuzzleRoundOverEvent>(OnSimComplete));

		// Add the random quit helper if a timeout is specified
		if(TestSetup.SimSetup.m_SimTimeOutMinutes > 0)
		{
			StartCoroutine(crRandomQuit());
		}

		//
		// One game per loop
		//

		for(;;)
		{
			// Yields every frame, so each pass of the loop is one frame.
			yield return null;

			// When bSim is false the frame is idle, and the loop keeps polling until it becomes
			// true.
			if(!bSim)
			{
			}

			// When we're done in simulation mode, automatically close the window
			else if(m_HoldInput.isHeld)
			{
				// Exit the current round by clicking through out of moves window
				if (m_UIRoundOver != null)
				{
					yield return new WaitForSeconds(3.0f * speedMod);

					// valid win, just close the window
					if(progressEvent.goalAchieved)
					{
						// A round that met its goal just closes the popup.
						Singleton<UIPopupManager>.Instance.AttemptClosePopup(true);
					}
					// decline winnings and click 'leave' button
					else
					{
						// A failed round takes the out-of-moves quit path and then cancels, with
						// pauses between the messages so each UI step can react.
						ProcessMessage("OutOfMovesQuit");

						yield return new WaitForSeconds(1.0f * speedMod);

						ProcessMessage("cancel");

						yield return new WaitForSeconds(5.0f * speedMod);
					}

					yield return new WaitForSeconds(1.0f * speedMod);
				}
			}

			// Just wrap the input layer with the AI decision layer and setup the same cadence
			else
			{
				// Each move asks the AI for a pair of pieces using the current analyzer and
				// simplified board. It then fills the same selection state a touch would before
				// calling FinishMove.
				MatchThree.CBoardAnalyzer analyzer = MatchThree_GetBoardAnalyzer();
				MatchThree.CBoardAnalyzer.CSimpleBoard board = MatchThree_GetSimpleBoard();

				PuzzlePiece pieceA, pieceB;
				if (m_CurrentAI != null && m_CurrentAI.FindMove(analyzer, board, out pieceA, out pieceB)) {
					bsLastTouched = pieceA.boardSpot;
					selectedList.Add(pieceA);
					selectedList.Add(pieceB);
				} else {
					AILog.Error("MatchThree_crSim", "Couldn't find a valid move on board.  Stopping simulation...");
					// With no legal move the coroutine ends, and the simulation stops for this
					// instance.
					yield break;
				}

				STouchInfo pTouchInfo;
				// Touch info is computed from the last selected piece back to the first and stored
				// as the last touch, matching what a real swipe records.
				MatchThree_CalcTouchInfo(selectedList.last, selectedList.first, out pTouchInfo);
				m_pLastTouchInfo = pTouchInfo;

				// Artificial delay between "touch up" and the resulting match
				yield return new WaitForSeconds(0.3f * speedMod);
				yield return StartCoroutine(FinishMove());
			}
		}
	}

	// Simulation complete, log data
	void OnSimComplete(PuzzleRoundOverEvent e)
	{
		// Removing the listener first means the result is handled once per registration.
		m_EventBank.Remove(ZEventBank.Listener<PuzzleRoundOverEvent>(OnSimComplete));

		PuzzleProgressEvent prog = e.puzzle.progressEvent;
		PuzzleMovesEvent moves = e.puzzle.movesEvent;
		// Results are written offline only for Continuous and Playlist simulation types; other
		// types ignore them.
		if (TestSetup.Get.m_SimulationSetup.m_SimulationType == TestSetup.SimulationType.Continuous ||
		    TestSetup.Get.m_SimulationSetup.m_SimulationType == TestSetup.SimulationType.Playlist)
			AIFileLoggingUtility.ReportGameResultOffline(prog, moves);
	}

	public static Puzzle get { get; private set; }
	/// <summary>
	/// Alias for `get`; both return the same static instance.
	/// </summary>
	public static Puzzle Get { get { return get; } }

	public SelectionListEvent selectedList { get; private set; }

	public HashSet<BoardCell> fillPoints { get; private set; }

	public MatchThree.CSwapInfo SwapInfo { get; private set; }

	public bool IsPaused { get { return m_bPaused; } }

	/// <summary>
	/// Builds the set of spots involved in any potential match the analyzer finds. Potential
	/// matches with null blocks are skipped. The set removes duplicates where several matches share
	/// a spot. The analyzer and spots come from the static instance, not from `this`.
	/// </summary>
	public HashSet<BoardSpot> CalcAllPotentialMatchBoardSpotSet() {
		HashSet<BoardSpot> blockSpots = new HashSet<BoardSpot>();
		List<MatchThree.CBoardAnalyzer.CPotentialMatch> pPotentialMatches = get.MatchThree_GetBoardAnalyzer().GetPotentialMatches();
		foreach(MatchThree.CBoardAnalyzer.CPotentialMatch potentialMatch in pPotentialMatches) {
			if(potentialMatch.m_pBlocks != null) {
				foreach(MatchThree.CBoardAnalyzer.CMatchBlock matchBlock in potentialMatch.m_pBlocks) {
					blockSpots.UnionWith(matchBlock.ToHashSet (get));
				}
				// m_crFrom is also added, because that cell is part of the potential match even
				// though it lies outside the blocks.
				BoardSpot blockJumper = get.GetBoardSpot(potentialMatch.m_crFrom);

				if(blockJumper != null) {
					blockSpots.Add(blockJumper);
				}
			}
		}
		return blockSpots;
	}

	/// <summary>
	/// Histogram of matching types over allPieces. A type with no pieces on the board has no key,
	/// so callers must not assume every enum value is present.
	/// </summary>
	public Dictionary<PuzzlePiece.eMatchingPieceType, int> CountMatchingPieceTypes() {
		Dictionary<PuzzlePiece.eMatchingPieceType, int> pieceTypeCount = new Dictionary<PuzzlePiece.eMatchingPieceType, int>();

		foreach(PuzzlePiece piece in allPieces) {
			if(!pieceTypeCount.ContainsKey(piece.m_MatchingPieceType))
				pieceTypeCount[piece.m_MatchingPieceType] = 0;

			++pieceTypeCount[piece.m_MatchingPieceType];
		}

		return pieceTypeCount;
	}

	public PuzzleMovesEvent movesEvent { get; private set; }

	public PuzzleProgressEvent progressEvent { get; private set; }

	public PuzzleTimerEvent timerEvent { get; private set; }

	public PuzzleMoveCompleteEvent moveCompleteEvent { get; private set; }

	public bool freeChaining { get; private set; }

	public TeleportData Teleports { get; private set; }

	public CRPair TopLeftVisibleCell {
		get {
			return m_ScrollForObjectiveScript.TopLeftVisibleCell;
		}
	}

	public BoardSpot bsLastTouched { get; private set; }

	public bool darkLock { get; private set; }

	public GameObject m_pPuzzleSceneInstance { get; private set; }

	public Vector3 vOffset { get; private set; }

	public Vector3 vPieceSpacingInv { get; private set; }
	public List<BoardSpot> board { get; private set; }

	public List<BoardCell> boardCells { get; private set; }

	public HashSet<PuzzlePiece> allPieces { get; private set; }

	public HashSet<PuzzlePiece> movingPieces { get; private set; }
	/// <summary>
	/// True while at least one piece is registered as moving.
	/// </summary>
	public bool anyMoving { get { return movingPieces.Count > 0;} }

	public HashSet<PuzzlePiece> movingPiecesBS { get; private set; }
	/// <summary>
	/// Unlike anyMoving, this checks movingPiecesBS through the HasValidElementsAndFix extension
	/// rather than by Count alone.
	/// </summary>
	public bool anyMovingBS { get { return movingPiecesBS.HasValidElementsAndFix(); } }

	public HashSet<PuzzlePiece> matchingTypes { get; private set; }

	public HashSet<PuzzlePiece> multiMatchTypes { get; private set; }

	public HashSet<BoardSpot> m_pBlockedBoardSpots { get; private set; }

	public HashSet<string> m_pLevelBlocker { get; private set; }

	public int cols { get { return puzzleLevelData.columns;	} }

	public int rows { get { return puzzleLevelData.rows; } }

	/// <summary>
	/// The larger board dimension; a 9×7 board gives 9.
	/// </summary>
	public int maxDim { get { return Mathf.Max( cols, rows ); } }

	public bool roundOver  { get; private set; }

	private void OnApplicationPauseEvent(ApplicationPauseEvent e) {
		// On resume, the selection is cleared unless a move is mid-finish, and the stored pending
		// round-end payload is emptied.
		if (!e.pause) {
			if (!m_bFinishingMove) {
				if(selectedList != null)
					selectedList.Clear();
			}
			ZUserKeys.SetString("PendingRoundEndEvent", string.Empty);
		} else {
			// Once the round is final, pausing stores nothing.
			if (m_IsRoundFinal) {
				return;
			}

			// The round result is switched to Abandon only while the analytics payload and
			// snapshot are built, so the stored event reports an abandon. It is then restored so
			// that a resumed round keeps its real result.
			PuzzleProgressEvent.RoundResult resultBeforeAbandon = progressEvent.m_RoundResult;
			progressEvent.m_RoundResult = PuzzleProgressEvent.RoundResult.Abandon;

			AnalyticsEventData eventData = AnalyticsService.GenerateRoundEndEventData(
				SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime, new PuzzleRoundOverEvent (get, PuzzleStateSnapshot.CreateSnapshotFromCurrentPuzzleState ()));

			if (eventData != null) {
				string serializedEventData = MiniJSON.Json.Serialize (eventData.m_oDataDictionary);

				// The payload is stored only when serialization produced a non-empty string, so a
				// null eventData leaves the key as it was.
				if (!string.IsNullOrEmpty (serializedEventData)) {
					ZUserKeys.SetString ("PendingRoundEndEvent", serializedEventData);
				}
			}

			progressEvent.m_RoundResult = resultBeforeAbandon;
		}
	}

	private void OnApplicationQuitEvent(ApplicationQuitEvent e) {
		// The pending key is cleared because the round is finalized here as an abandon, so no
		// payload should remain for later.
		ZUserKeys.SetString("PendingRoundEndEvent", string.Empty);

		progressEvent.m_RoundResult = PuzzleProgressEvent.RoundResult.Abandon;

		FinalizeRound();
	}

	public PuzzleLevelData puzzleLevelData { get; private set; }
	public Vector3 vPuzzleWorld { get; private set; }
	public float fPuzzleScale { get; private set; }

	public Vector3 vCamDepth { get; private set; }

	public GOTracker goTracker { get; private set; }

	public int destructionRound {
		get;
		private set;
	}

	public void IncDestructionRound() {
		// Incremented only through this method; the setter is private.
		destructionRound += 1;
	}

	public float m_fWorstBoardFirePct { get; private set; }
	public bool m_bTriggeredMovesLeftRewards { get; set; }

	/// <summary>
	/// Gets a value indicating whether there's a power up in progress.
	/// </summary>
	/// <value><c>true</c> if there's a power up in progress; otherwise, <c>false</c>.</value>
	public bool IsPowerupInProgress
	{
		get { return m_PowerupInProgress; }
	}

	public bool isRetry { get; private set; }

	public bool isPostRound { get; private set; }

	public int m_nUnoccludedObjectLayer { get; private set; }

	/// <summary>
	/// Gets a value indicating whether to ignore special piece effects on level load that contradict the prevent
	/// effects placement's value (prevents a cake or generator being activated or otherwise adjusted on the first frame).
	/// </summary>
	/// <value><c>true</c> if ignore special piece effect on level load; otherwise, <c>false</c>.</value>
	public bool IgnoreSpecialPieceEffectsOnLevelLoad
	{
		get { return m_IgnoreSpecialPieceEffectsOnLevelLoad; }
	}

	/// <summary>
	/// Provides an instance of segment-specific data required by transports.
	/// </summary>
	/// <value>The fill segments.</value>
	public List<Transport> FillSegments
	{
		get { return m_FillSegments; }
	}

	/// <summary>
	/// Returns whether the puzzle round is currently in progress.
	/// </summary>
	public static bool IsPuzzleRoundInProgress
	{
		// False whenever no instance is registered, so it is safe to query between rounds.
		get { return get != null && get.m_IsPuzzleRoundInProgress; }
	}

	/// <summary>
	/// Decides, per character, whether the round is close to being won. It reads total and
	/// remaining objective counts from ObjectiveManager. Nothing counts as close when no objectives
	/// remain or the character has no case.
	/// </summary>
	public bool IsCloseCall()
	{
		ObjectiveManager manager = ObjectiveManager.get;

		int totalObjectiveCount = 0;
		int remainingObjectiveCount = 0;

		manager.CalcTotalObjectiveCounts(ref totalObjectiveCount, ref remainingObjectiveCount);

		if(remainingObjectiveCount > 0)
		{
			switch(GetCharacter())
			{
			case Puzzle_Character.Character.Chloe:
			{
				// Met when either threshold holds: few objectives left, or few obstacle layers on
				// reveal spots.
				if(remainingObjectiveCount <= Config.getValue("CloseCallReveals", 2) ||
				   CountRemainingObstacles() <= Config.getValue("CloseCallRevealObstacles", 5))
				{
					return true;
				}
				break;
			}
			case Puzzle_Character.Character.Duke:
			{
				if(remainingObjectiveCount <= Config.getValue("CloseCallDigging", 2) ||
				   CountRemainingObstacles() <= Config.getValue("CloseCallDiggingObstacles", 5))
				{
					return true;
				}
				break;
			}
			case Puzzle_Character.Character.Gidget:
			{
				// This case needs both conditions: few objectives left and droppers near a basket.
				// If any dropper has no basket below it, the distance is kNoBasketDistance.
				if(remainingObjectiveCount <= Config.getValue("CloseCallDrops", 2) &&
				   CountDropperDistance() <= Config.getValue("CloseCallDropsToys", kDefaultCloseCallDropsToys))
				{
					return true;
				}
				break;
			}
			case Puzzle_Character.Character.Max:
			{
				if(remainingObjectiveCount <= Config.getValue("CloseCallScore", kDefaultCloseCallScore))
				{
					return true;
				}
				break;
			}
			case Puzzle_Character.Character.Leonard:
			{
				// Bails out when remaining exceeds total objectives times the multiplier, e.g. 3
				// objectives × 4 = 12, so 13 remaining is not close. Otherwise it asks each
				// objective with the threshold 7.
				if(remainingObjectiveCount > manager.NumTotalObjectives * Config.getValue("CloseCallRecipeCountMultiplier", 4))
					return false;

				return manager.AreIndividualObjectivesClose(Config.getValue("CloseCallRecipes", 7));
			}
			case Puzzle_Character.Character.Mel:
			{
				if(remainingObjectiveCount <= Config.getValue("CloseCallSquirrels", 3))
				{
					return true;
				}
				break;
			}
			// Snow's default should be he's about to match his final reveal set
			case Puzzle_Character.Character.Snowball:
			{
				if(remainingObjectiveCount <= Config.getValue("CloseCallReveals", 2) ||
				   CountRemainingObstacles() <= Config.getValue("CloseCallRevealObstacles", 5))
				{
					return true;
				}
				break;
			}
			default:
			{
				break;
			}
			}
		}

		return false;
	}

	/// <summary>
	/// Sums jelly, lock wall and block counts, plus 1 per viper, on spots that contain a board
	/// reveal. Spots without a reveal add nothing.
	/// </summary>
	private int CountRemainingObstacles()
	{
		int closeCallObstacleCount = 0;
		foreach (var boardSpot in board)
		{
			if (boardSpot.ContainsBoardReveal())
			{
				// Obstacles remaining
				closeCallObstacleCount += boardSpot.m_Jelly;
				closeCallObstacleCount += boardSpot.m_LockWall;
				closeCallObstacleCount += boardSpot.m_Block;
				closeCallObstacleCount += boardSpot.m_Viper ? 1 : 0;
			}
		}
		return closeCallObstacleCount;
	}

	/// <summary>
	/// Gets the approximate number of total layers that need to be completely uncovered by level reveal and strand tasks.
	/// </summary>
	/// <returns>The total number of layers remaining.</returns>
	public int GetRevealLayerCount()
	{
		// Unlike CountRemainingObstacles, this includes case layers, leaves out vipers, and counts
		// a negative count as 0.
		int layerCount = 0;

		// Count the obstacles on the board to get the total layers to be revealed by level reveal tasks
		foreach (var boardSpot in board)
		{
			if (boardSpot.ContainsBoardReveal())
			{
				layerCount += (boardSpot.m_Jelly > 0) ? boardSpot.m_Jelly : 0;
				layerCount += (boardSpot.m_LockWall > 0) ? boardSpot.m_LockWall : 0;
				layerCount += (boardSpot.m_Block > 0) ? boardSpot.m_Block : 0;
				layerCount += (boardSpot.m_Case > 0) ? boardSpot.m_Case : 0;
			}
		}

		return layerCount;
	}
		
	/// <summary>
	/// Counts droppers currently sitting on board spots; a spot without a piece adds nothing.
	/// </summary>
	public int GetVisibleDropperCount()
	{
		int count = 0;
		foreach(var boardSpot in board)
		{
			if(boardSpot.puzzlePiece != null && boardSpot.puzzlePiece.IsDropper)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// For each dropper it walks increasing row indices from the row below it, counting each row,
	/// missing spots included, up to and including the first spot with a basket. The total is
	/// summed over all droppers. For example, a dropper at row 2 with a basket at row 5 adds 3.
	/// </summary>
	public int CountDropperDistance()
	{
		int distance = 0;
		foreach (var boardSpot in board)
		{
			if (boardSpot.puzzlePiece != null && boardSpot.puzzlePiece.IsDropper)
			{
				int row;
				for (row = boardSpot.coordinates.row + 1; row < rows; ++row)
				{
					var dropperSpot = GetBoardSpot(boardSpot.coordinates.col, row);
					if (dropperSpot == null)
					{
						distance++;
						continue;
					}
					distance++;
					if (dropperSpot.m_Basket > 0)
					{
						break;
					}
				}
				// If the walk reached `rows` without finding a basket, that dropper has no
				// reachable basket. The method returns kNoBasketDistance at once, dropping any
				// partial sum.
				if (row == rows)
				{
					return kNoBasketDistance;
				}
			}
		}
		return distance; 
	}

	static void OnDebugQuestSuccess(int dummy)
	{
		IGameManager gm = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();

		// Debug actions only act while the game is in the puzzle state.
		if(gm.gameState != eStates.puzzle)
		{
			return;
		}

		if(gm.SelectedLevelRuntime.IsOrangeThroneEventLevel)
		{
			// The target stays 0 except at the event's final level, where it takes the active
			// board-reveal objective's target.
			int target = 0;
			IOrangeThroneSystem orangeThroneSystem = SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>();
			// Lock in the objective count as score
			if(orangeThroneSystem.IsAtFinalLevel)
			{
				Objective boardObjective = ObjectiveManager.get.GetActiveObjectiveByType(Objective.Types.BoardRevealAny);
				if(boardObjective != null)
				{
					target = boardObjective.Target;
				}
			}
			SubsystemContainerSingleton<GameSystems>.Get<IOrangeThroneSystem>().OnEventLevelComplete(get.movesEvent.movesLeft, gm.SelectedLevelRuntime.IsLastLevelInChapter, target);
		}

		int numStars = DebugMenu.GetInt("Puzzle/Force Success Star Count", 3);

		// The debug int allows 0, and any value outside 1–3 picks a random star count.
		// Random.Range with int arguments excludes 4, so the result is 1, 2 or 3.
		if(numStars < 1 || numStars > 3)
		{
			numStars = UnityEngine.Random.Range (1, 4);
		}

		if(get != null)
		{
			// The score is adjusted to the chosen star level and success is forced before the
			// shared end path runs, so goalAchieved takes the success branch there.
			get.progressEvent.AdjustScoreToHitStarLevel(numStars);
			get.progressEvent.forceSuccess = true;
			OnDebugQuestEnd (dummy);
		}
	}

	static void OnDebugQuestEnd(int dummy)
	{
		if(SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().gameState != eStates.puzzle)
		{
			return;
		}

		if(get != null)
		{
			get.progressEvent.forceEnd = true;
			if(get.progressEvent.goalAchieved)
			{
				// On success, input is held indefinitely and the round is finalized before the
				// success/fail window opens.
				get.m_HoldInput.Hold(float.MaxValue);
				get.FinalizeRound();
				get.showSuccessFailWindow();
			}
			else
			{
				// On failure, the game hold is used and the out-of-moves popup opens after a
				// 2-second delay.
				get.m_HoldInput.Hold(get.m_GameHold, float.MaxValue);
				get.showOutOfMoves(2f);
			}
		}
	}

	static void OnDebug1MoveLeft(int dummy)
	{
		Puzzle currentPuzzle = get;
		if (currentPuzzle != null)
		{
			// Adds the negative of (movesLeft − 1); e.g. 7 moves left adds −6, leaving 1.
			currentPuzzle.movesEvent.AddMoves(-(currentPuzzle.movesEvent.movesLeft - 1), true);
		}
	}

	static void OnDebugCompleteWave(int dummy)
	{
		get.m_pObjectiveManager.Debug_CompleteCurrentWave();
	}

	static void OnDebugShimmerTest(int dummy)
	{
		@get.CreatePuzzleBoardShimmer();
	}

	void Awake()
	{
		if (TestSetup.IsSimulating)
		{
			m_StartTime = Time.realtimeSinceStartup;
		}

		// The random sequence is seeded from the target seed supplied by DynamicDifficultyManager
		// before any other setup.
		m_pPuzzleRandomNumberSequence = new PuzzleRandomNumberSequence();
		int targetPuzzleSeed = DynamicDifficultyManager.get.GetTargetPuzzleSeed();
		m_pPuzzleRandomNumberSequence.Init(targetPuzzleSeed);

		goTracker = new GOTracker();
		m_InputQueue = new Queue<Vector2> ();

		m_holdSelectEffectInstance = new PieceEffect.Instance();

		m_HoldInput = new HoldSystem();
		m_GameHold = HoldInput();

		m_sBackButtonFunction = new List<string>();

		// The collections and level data are created here so that Start, the scene-load callback
		// and the debug handlers can use them without null checks.
		puzzleLevelData = new PuzzleLevelData();
		progressEvent = new PuzzleProgressEvent();

		allPieces = new HashSet<PuzzlePiece>();
		movingPieces = new HashSet<PuzzlePiece>();
		movingPiecesBS = new HashSet<PuzzlePiece>();
		matchingTypes = new HashSet<PuzzlePiece>();
		multiMatchTypes = new HashSet<PuzzlePiece>();
		m_pBlockedBoardSpots = new HashSet<BoardSpot>();
		m_pLevelBlocker = new HashSet<string>();

		var uiScorePopParent = new GameObject("ScorePops").transform;
		uiScorePopParent.parent = m_ObjectManagerObjects.gameObject.transform;
		uiScorePopParent.ResetLocal();
		// The score-pop pool gets a prefab chosen by the quality selector, normal or low quality,
		// and is parented under a new ScorePops transform.
		m_UIScorePopPool = new UIScorePop.Pool(SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().QualitySelector(
			puzzleLevelData.PuzzleLevelGameRes.m_DestroyPieceSettings.m_ScorePop,
			puzzleLevelData.PuzzleLevelGameRes.m_DestroyPieceSettings.m_ScorePopLQ), uiScorePopParent);

		vPieceSpacingInv = m_PieceSpacing.Inverse();

		m_nActiveAnimateToTargetCounter = 0;

		// The board offset spans the whole grid. For example, 9 columns and 9 rows with unit
		// spacing give (8, 8, 0) plus m_PieceOffset.
		vOffset = new Vector3((cols - 1) * m_PieceSpacing.x, (rows - 1) * m_PieceSpacing.y, 0) + m_PieceOffset;
		RenrobexPlugin.Instance.StartAudioListener();
		m_nUnoccludedObjectLayer = LayerMask.NameToLayer(m_UnoccludedLayerName);
		// NameToLayer returns -1 for an unknown name, which this assert reports.
		Log.Assert(m_nUnoccludedObjectLayer >= 0, "Awake", "UnoccludedLayerName is referencing a non-existent layer: {0}", m_UnoccludedLayerName);

		fPuzzleScale = 1.0f;

		m_bTriggeredMovesLeftRewards = false;
		if(TestSetup.IsSimulating)
		{
			// In simulation, Unity's time scale is set to the simulation speed; a speed of exactly
			// 1 leaves it untouched.
			if(TestSetup.SimSetup.m_SimulationSpeed != 1.0f)
				Time.timeScale = TestSetup.SimSetup.m_SimulationSpeed;
		}
	}

	void OnDestroy()
	{
		// The impulse purchase counter resets whenever the puzzle is torn down.
		ZUserKeys.SetInt("ImpulsePurchaseCount", 0);

		if (TestSetup.IsSimulating)
		{
			Log.Info("OnDestroy", "Finished puzzle run in {0}s", (Time.realtimeSinceStartup - m_StartTime).ToString());
		}

		if (m_pPuzzleRandomNumberSequence != null)
		{
			m_pPuzzleRandomNumberSequence.Deinit();
			m_pPuzzleRandomNumberSequence = null;
		}

		// The HUD built through UIPrefabber, used when m_GameHUD is null, is destroyed here. The
		// prefab HUD path leaves its instance alone.
		if(m_UI.m_GameHUD == null && UIGameHUD.get != null)
		{
			ZDestroy.Destroy(UIGameHUD.get.gameObject);
		}
		
		// The fallback scene is unloaded only if the async path actually loaded it.
		if(m_PuzzleSceneFallback.LoadedObject != null)
		{
			m_PuzzleSceneFallback.UnloadAsset();
		}

		puzzleLevelData.CleanUp();

		ScoreZone.PostLevelCleanUp();

		RenrobexPlugin.Instance.StopAudioListener();
	}

	void Start()
	{
		InputTracker.Get.m_IgnoreMultitouch = true;

		// Stashed the scene object with the content.  Just use that if possible
		if(puzzleLevelData.PuzzleLevel.m_SceneObject != null)
		{
			LevelSceneLoaded(puzzleLevelData.PuzzleLevel.m_SceneObject);
		}
		// Otherwise, we load the level async
		else
		{
			LoadFallbackPuzzleScene();
		}

		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.IntroStart));
	}

	private void LoadFallbackPuzzleScene()
	{
		m_PuzzleSceneFallback.LoadAssetAsync<UnityEngine.Object>(LevelSceneLoaded);
	}

	private void LevelSceneLoaded(UnityEngine.Object obj)
	{
		GameObject pPrefabSource = null;

		if(obj == null)
		{
			// A null load result starts another async load, so this repeats until a scene object
			// arrives.
			LoadFallbackPuzzleScene();
			return;
		}

		pPrefabSource = (GameObject)obj;

		m_pPuzzleSceneInstance = Prefabber.Build(pPrefabSource, transform.parent, true);

		if(m_UI.m_GameHUD != null)
			Prefabber.Build(m_UI.m_GameHUD, transform.parent, true);
		else
			UIPrefabber.Build(m_UI.m_UnityGameHUD);

		ZEventSystem.Raise(progressEvent);

		// Set before crStartPlay begins, so special pieces are not triggered on the first frame of
		// play.
		m_IgnoreSpecialPieceEffectsOnLevelLoad = true;

		StartCoroutine(crStartPlay());

		DebugMenu.AddBool("Puzzle/Skip Bonus Flow", false, (b) => m_ForceSkipBonusFlow = b, false);
		DebugMenu.AddBool("Free Chaining", false, (b) => freeChaining = b, true);
		DebugMenu.AddAction("Puzzle/Shuffle Test", a => StartCoroutine(crCheckShuffle(true)));
		DebugMenu.AddAction("Puzzle/QuestSuccess", OnDebugQuestSuccess);
		DebugMenu.AddAction("Puzzle/QuestEnd", OnDebugQuestEnd);
		DebugMenu.AddInt("Puzzle/Force Success Star Count", 3, 0, 3, null, false);
		DebugMenu.AddAction("Puzzle/1 move left", OnDebug1MoveLeft);
		DebugMenu.AddAction("Puzzle/Shimmer Test", OnDebugShimmerTest);
		DebugMenu.AddAction("Puzzle/Complete Wave", OnDebugCompleteWave);

		// OR-ing with the test setup flag means either the debug toggle or the test setup can turn
		// free chaining on.
		freeChaining |= TestSetup.Get.m_FreeChaining;
	}

	void Update()
	{
		// Uses scaled frame time, so puzzleTime follows Time.timeScale, including the simulation
		// speed set in Awake.
		puzzleTime += Time.deltaTime;
	}

	void AssertPiecesOnBoardAreValid()
	{
	}

	void AssertFillTracesAreValid()
	{
		foreach (var piece in get.allPieces)
		{
			Log.Assert(piece.fillTrace == null || piece.fillTrace.puzzlePiece != this, "AssertFillTracesAreValid", "Some piece ft is refrencing a destroyed piece");
		}
		if(board != null)
		{
			foreach(var spot in get.board)
			{
				Log.Assert(spot.fillTrace == null || spot.fillTrace.puzzlePiece != this, "AssertFillTracesAreValid", "Some piece ft is refrencing a destroyed piece");
			}
		}
	}

	/// <summary>
	/// Helper function for MatchThree_crProcessMove & related methods to visualize the locations of grid positions
	/// </summary>
	/// <param name="cr">Cr.</param>
	/// <param name="c">C.</param>
	/// <param name="fDuration">F duration.</param>
	[System.Diagnostics.Conditional("PUZZLE_DIAGNOSTICS")]
	public static void GridHilite(CRPair cr, Color c, float fDuration)
	{
		// Because of the Conditional attribute, calls to this method are removed at compile time
		// unless PUZZLE_DIAGNOSTICS is defined.
		Vector3 v = get.CalcPos(cr);
	}
}
