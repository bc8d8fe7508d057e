/*
 * Drives the tutorial steps on the puzzle board (a guided match, unlocking, selecting, using and
 * placing a powerup) and supplies the nested data types, a conveyor animation helper and a grid
 * pathfinder. Most tutorial coroutines follow the same pattern. Each calls EnableInput with a hold
 * guid, darkens pieces and disables their selection, and sets darkLock. It then polls once per
 * frame until the awaited action happens or the level quits as a fail, restores the pieces, and
 * calls HoldInput with the same guid. Pathing needs InitPathing first, because CalcPath takes
 * nodes from the pool it fills and hands them back through ReleaseNodes.
 */
using leash.core.behaviour;
using leash.core.subsystems;
using leash.game;
using leash.game.puzzle;
using MatchThree;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Puzzle : BaseBehaviour
{
	#region FTUE
	/// <summary>
	/// Guides a single match. Unless m_MatchAny is set, it hints the pieces at the tutorial spots,
	/// lights them plus the first potential match block found from the first two pieces, and lets
	/// only those pieces be selected. The step ends on a new move or tap action, on a new powerup
	/// use when bCanReleaseOnPowerupUsed is set, or on a quit fail. It cancels instead if a powerup
	/// is already running.
	/// </summary>
	private IEnumerator crFTUEMatch3(PuzzleFTUESteps ftue, Guid ftueHold, bool bCanReleaseOnPowerupUsed)
	{
		Vector3[] posArray = null;
		EnableInput(ftueHold);
		darkLock = true;
		if (!ftue.m_MatchAny)
		{
			List<PuzzlePiece> pieces = ftue.m_BoardSpotIndices.Select(bsi => GetBoardSpot(bsi).puzzlePiece).ToList();
			if (pieces.Count < 1)
			{
				yield break;
			}

			hintChain = pieces;
			SetHint();

			var pSpotsToLight = new List<PuzzlePiece>();

			var pBoardAnalyzer = MatchThree_GetBoardAnalyzer();
			CBoardAnalyzer.CSimpleBoard pSimpleBoard = m_pSimpleBoard;

			// The analyzer reads the simple board, so it is refilled from the live puzzle first;
			// pSimpleBoard is the same object as m_pSimpleBoard.
			m_pSimpleBoard.Fill(this);
			pBoardAnalyzer.BuildInitialBoard(pSimpleBoard, true);

			var pMatchBlocks = new List<CBoardAnalyzer.CMatchBlock>();
			if (pieces.Count > 1)
			{
				// Only the first two pieces are analyzed. If they give no match block and cannot
				// merge, an error is logged but the step still runs.
				pBoardAnalyzer.BuildPotentialMatchBlocks(pMatchBlocks, pieces[0].coordinates, pieces[1].coordinates, pSimpleBoard);
				if (pMatchBlocks.Count <= 0)
				{
					int nSimpleIndex0 = m_pSimpleBoard.CalcIndex(pieces[0].coordinates);
					int nSimpleIndex1 = m_pSimpleBoard.CalcIndex(pieces[1].coordinates);
					if( !m_pSimpleBoard.CanPiecesMerge(nSimpleIndex0, nSimpleIndex1) )
					{
						Log.Error("crFTUEMatch3", "Match 3 FTUE cannot make a match");
					}
				}
			}

			foreach (PuzzlePiece pPiece in pieces)
			{
				pSpotsToLight.Add(pPiece);
			}

			// The first match block's spots are lit as well, so the player sees what the swap
			// completes; a piece listed twice just gets Darken(false) twice.
			if (pMatchBlocks.Count > 0)
			{
				List<BoardSpot> pMatchSpots = pMatchBlocks[0].ToList(this);
				foreach (BoardSpot bs in pMatchSpots)
				{
					pSpotsToLight.Add(bs.puzzlePiece);
				}
			}

			// With three tutorial pieces, a chain needs at least three; the minimum is reset to 0
			// after the loop.
			selectedList.SetMinChain(pieces.Count);

			foreach (PuzzlePiece pp in allPieces)
			{
				pp.DisableSelection(true);
				pp.Darken(true);
			}
			foreach (PuzzlePiece pPiece in pieces)
			{
				pPiece.DisableSelection(false);
			}
			foreach (PuzzlePiece pp in pSpotsToLight)
			{
				pp.Darken(false);
			}
			// posArray is only set in this branch, so in match-any mode the hand is never
			// repositioned.
			posArray = pieces.Select(p => p.transform.position).ToArray();
		}

		GameObject finger = null;
		if (ftue.HandPrefab)
		{
			finger = Prefabber.Build(ftue.HandPrefab, transform, true);
			finger.SetActive(true);
		}

		// These baselines let the loop notice a move or powerup use made after the step began.
		int nMoveCountPlusTapActions = movesEvent.moveCountPlusTapActions;
		int nPowerupsUsedPrevCount = movesEvent.powerupsUsed.Count;

		bool bCancelFTUE = false;

		while (true)
		{
			// This is checked before the yield, so a powerup already in progress cancels the step
			// before its first frame.
			if( m_PowerupInProgress )
			{
				bCancelFTUE = true;
				break;
			}

			yield return null;

			if (progressEvent.quitFail)
			{
				break;
			}

			if (movesEvent.moveCountPlusTapActions > nMoveCountPlusTapActions)
			{
				break;
			}

			if( bCanReleaseOnPowerupUsed && movesEvent.powerupsUsed.Count > nPowerupsUsedPrevCount )
			{
				break;
			}

			// While a move is finishing, the hand and hint are not refreshed but the exit checks
			// above still run.
			if( m_bFinishingMove )
			{
				continue;
			}

			if (finger != null && posArray != null)
			{
				finger.transform.position = posArray[0];

				SetHint();
			}

			if( ftue.m_MatchAny )
			{
				// In match-any mode the dark lock stays on only while a hand prefab is shown.
				darkLock = (finger != null);
				selectedList.DarkUpdate();
			}
		}
		darkLock = false;
		HintReset();
		selectedList.SetMinChain(0);

		foreach (PuzzlePiece pp in allPieces)
		{
			pp.Darken(false);
			pp.DisableSelection(false);
		}

		if (m_UIFTUE != null)
		{
			UITutorialDialog dialogScript = m_UIFTUE.GetComponentInChildren<UITutorialDialog>();
			if (dialogScript != null) { dialogScript.HideDialog(); }
		}

		ZDestroy.Destroy(finger);

		// A cancelled step leaves input enabled and does not wait for the move to finish.
		if( !bCancelFTUE )
		{
			HoldInput(ftueHold);

			if( ftue.m_Match3WaitForMoveFinished )
			{
				// Waits until no move is finishing and nothing is left selected.
				while( m_bFinishingMove || !selectedList.empty )
				{
					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// Plays the unlock presentation on the HUD button for the tutorial powerup, then waits for the
	/// in-game powerup presentation coroutine to finish.
	/// </summary>
	private IEnumerator crFTUEUnlockPowerup(PuzzleFTUESteps ftue)
	{
		GameObject oPowerup = UIGameHUD.get.PowerupMap[ftue.m_Powerup];
		UIPowerup uiPU = oPowerup.GetComponent<UIPowerup>();
		uiPU.TryUnlockPresentation();
        yield return StartCoroutine(crNewInGamePowerupPres());
	}

	/// <summary>
	/// Darkens every piece and every empty playable spot without a blocker, and enables only the
	/// tutorial powerup's HUD button with its tutorial highlight. It waits until a powerup is in
	/// progress or the level quits as a fail, then undoes the darkening.
	/// </summary>
	private IEnumerator crFTUESelectPowerup(PuzzleFTUESteps ftue, Guid ftueHold)
	{
		EnableInput(ftueHold);

		foreach (PuzzlePiece pp in allPieces)
		{
			pp.DisableSelection(true);
			pp.Darken(true);
		}

		foreach (BoardSpot bs in board)
		{
			if (bs.offBoard || bs.puzzlePiece != null || bs.hasBlocker)
			{
				continue;
			}

			// Empty spots have no piece to darken, so their own overlay is switched on.
			bs.darken.SetActive(true);
		}

		darkLock = true;
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.PowerupFTUESelect, true));

		UIPowerup pTutorialSelectedPowerup = null;
		// Every other powerup button with a UIPowerup is disabled, so only the tutorial one can be
		// picked.
		foreach (KeyValuePair<string, GameObject> pLookup in UIGameHUD.get.PowerupMap)
		{
			GameObject pPowerupObject = pLookup.Value;
			UIPowerup pPowerup = pPowerupObject.GetComponent<UIPowerup>();
			if( pPowerup != null )
			{
				if ( pLookup.Key == ftue.m_Powerup )
				{
					pTutorialSelectedPowerup = pPowerup;
					pPowerup.EnableUsage();
				}
				else
				{
					pPowerup.DisableUsage();
				}
			}
		}

		if( pTutorialSelectedPowerup != null )
		{
			pTutorialSelectedPowerup.EnableTutorial(true);
		}

		while (true)
		{
			yield return null;
			if (progressEvent.quitFail)
			{
				break;
			}

			if( m_bFinishingMove )
			{
				continue;
			}

			if( m_PowerupInProgress )
			{
				break;
			}
		}

		if( pTutorialSelectedPowerup != null )
		{
			pTutorialSelectedPowerup.EnableTutorial(false);
		}

		foreach (PuzzlePiece pp in allPieces)
		{
			pp.DisableSelection(false);
			pp.Darken(false);
		}

		// Unlike the darkening loop, this restore does not skip blocker spots, so it clears the
		// overlay on every empty on-board spot.
		foreach (BoardSpot bs in board)
		{
			if (bs.offBoard || bs.puzzlePiece != null)
			{
				continue;
			}

			bs.darken.SetActive(false);
		}

		HoldInput(ftueHold);
	}

	/// <summary>
	/// Points an arrow at the tutorial board coordinate and darkens every other on-board spot. It
	/// waits for a hammer smash presentation event, a finishing move or a quit fail. It then spends
	/// the powerup's tutorial flag, cancels the powerup and restores the board.
	/// </summary>
	private IEnumerator crFTUEUsePowerup(PuzzleFTUESteps ftue, Guid ftueHold)
	{
		EnableInput(ftueHold);

		CRPair ftueCRPair = new CRPair(ftue.m_BoardCoords);

        GameObject goGlow = null;

		GameObject arrowPointerGameObject = null;
		// Kept in a field for the length of this step and cleared after the wait.
		m_pFTUEUsePowerupBoardSpot = GetBoardSpot(ftueCRPair);
		foreach (BoardSpot bs in board)
		{
			// The target spot keeps its overlay off and gets the arrow, raised by 2 on z and moved
			// to the unoccluded object layer.
			if ( bs.coordinates.row == ftueCRPair.row && bs.coordinates.col == ftueCRPair.col )
			{
				bs.darken.SetActive(false);
				arrowPointerGameObject = Prefabber.Build(m_UI.m_FetchFTUEArrowPrefab, bs.transform, false);
				Vector3 arrowPosition = arrowPointerGameObject.transform.position;
				arrowPosition.z = arrowPosition.z + 2.0f;
				arrowPointerGameObject.transform.position = arrowPosition;
				ChangeToUnoccludedLayer(arrowPointerGameObject);
				arrowPointerGameObject.SetActive(true);
				continue;
			}
			
			if (bs.offBoard)
			{
				continue;
			}

			bs.darken.SetActive(true);
		}

		darkLock = true;

		bool bPuzzlePieceSelected = false;
		// The listener only flips a local flag. It is added to m_EventBank for the wait and
		// removed right after, so later hammer smashes are not caught.
		ZEventBank.ListenerSet ls = ZEventBank.Listener<PuzzlePresentationEvent>(ppe =>
		{
			if( ppe.type == PuzzlePresentationEvent.types.PowerupHammerSmash )
			{
				bPuzzlePieceSelected = true;
			}
		});
		m_EventBank.Add(ls);

		while (true)
		{
			yield return null;

			if (progressEvent.quitFail)
			{
				break;
			}

			if( m_bFinishingMove )
			{
				// Here a finishing move ends the wait, where the other steps only skip that frame.
				break;
			}

			if( bPuzzlePieceSelected )
			{
				break;
			}
		}
		m_EventBank.Remove(ls);

		// remove ftue flag immediately after power up is selected
		SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().powerupInventory.getInv(ftue.m_Powerup).FTUEexpend();

		// Raised on every exit, so a powerup left armed by the tutorial is cancelled before input
		// is held again.
		ZEventSystem.Raise(new CancelPowerupEvent());
        
		darkLock = false;

		if( m_pFTUEUsePowerupBoardSpot != null )
		{
			m_pFTUEUsePowerupBoardSpot = null;
		}
		foreach (PuzzlePiece pp in allPieces)
		{
			pp.DisableSelection(false);
			pp.Darken(false);
		}

		foreach (BoardSpot bs in board)
		{
			if (bs.offBoard)
			{
				continue;
			}

			bs.darken.SetActive(false);
		}

        ZDestroy.Destroy(goGlow);
		ZDestroy.Destroy(arrowPointerGameObject);
	    HoldInput(ftueHold);
	}

	/// <summary>
	/// Spawns the tutorial powerup's mod type on the piece at the tutorial coordinate. It calls
	/// UsePowerup only when the inventory item exists, is enabled and the spawn helper reports
	/// success, then yields one frame.
	/// </summary>
	private IEnumerator crFTUEPlacePowerup(PuzzleFTUESteps ftue)
	{
		PowerupInventoryItem inv = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().powerupInventory.getInv(ftue.m_Powerup);
		PuzzlePiece ftuePiece = GetBoardSpot(new CRPair(ftue.m_BoardCoords)).puzzlePiece;
		if (inv != null && inv.enabled && SpawnModTypeAtRandomLocationHelper(inv.getID, null, ftuePiece))
		{
			UsePowerup(inv);
		}
		yield return null;
    }

    #endregion
	public void ChangeToUnoccludedLayer(GameObject pGameObject)
	{
		AIUtils.SetLayerRecursive(pGameObject, m_nUnoccludedObjectLayer);
	}

	/// <summary>
	/// The null checks come first, so the later member reads never run on a missing piece or spot;
	/// any one failing condition rejects the piece.
	/// </summary>
	private bool CanReplacePieceWithSpecialPiece(PuzzlePiece pp)
	{
		return pp != null
			&& pp.boardSpot != null
			&& pp.IsMovable
			&& pp.IsMatchingType
			&& !pp.HasSPL
			&& !pp.isScrollClipped
			&& !pp.IsClock()
			&& !pp.boardSpot.hasBlocker
			&& !pp.boardSpot.encased;
	}

	/// <summary>
	/// Only the plain space character counts; tabs and other whitespace do not.
	/// </summary>
	private static bool IsSpace(char c)
	{
		return c == ' ';
	}

	/// <summary>
	/// Serializable holder for the scene and prefab references the puzzle UI uses, set in the
	/// inspector.
	/// </summary>
	[System.Serializable]
	public class ui
	{
		public GameObject m_Objective;
		public GameObject m_RoundOver;
		public GameObject m_Fail;
		public GameObject m_LevelWin;
		public UIScorePop m_ScorePopup;
		public UIScorePop m_ScorePopupLQ;
		public PieceEffect m_SelectPieceEffect;
		public PieceEffect m_HoldSelectPieceEffect;
		public GameObject m_GameHUD;
		public GameObject m_UnityGameHUD;

		public GameObject m_PauseScreen;
		public GameObject m_QuitConfirm;
		public GameObject m_OutOfLives;
		public GameObject m_PowerupConfirm;
		public GameObject m_ShuffleText;
		public GameObject m_NextQuestNotificationReminderPrefab;
		public GameObject m_YummyGummyPopup;
		public GameObject m_FetchFTUEArrowPrefab;
		public GameObject m_ShuffleFailedText;
	}

	public struct STouchInfo
	{
		public bool m_bFirst;
		public bool m_bValidPiece;
		public bool m_bValidMove;
		public bool m_bMergeMove;

		/// <summary>
		/// Each field is assigned from the parameter with the matching name, even though the order
		/// differs from the signature.
		/// </summary>
		public STouchInfo(bool bFirst, bool bValidPiece, bool bValidMove, bool bMergeMove)
		{
			m_bFirst = bFirst;
			m_bValidMove = bValidMove;
			m_bValidPiece = bValidPiece;
			m_bMergeMove = bMergeMove;
		}
	}

	public class QueuedPiece
	{
		public PuzzlePiece m_PuzzlePiece;
		public HitInfo.Source m_Source;
	}

	/// <summary>
	/// Describes one hit on a piece, such as its position in the chain, the death delay, the source
	/// and overrides.
	/// </summary>
	public struct HitInfo
	{
		public int m_nChainPos;
		public float m_fPieceDeathDelay;
		public bool m_bForceHit;
		public bool m_bIndirectHit;
		public bool m_bSpreadFrosting;
		public bool m_bUserHit;
		public bool m_bForceNoSideHits;
		public Source m_eSource;
		public bool m_bHackDoNotCaseHit;
		public PuzzlePiece.eDieModes m_eOverrideDieMode;
		public enum Source : int
		{
			Normal,
			ComboLineClear,
			ComboAreaClear,
			ComboAITargeter,
			ComboColorBombHit,
			ComboDoubleColorBombClear,
			ComboColorChangerPlusColorBombClear,
			PowerupHammer,
			PowerupNormanDash,
			ComboColorChangerHit
		}
		/// <summary>
		/// Fields not covered by parameters start neutral: no forced side-hit suppression, Normal
		/// source, no override die mode.
		/// </summary>
		public HitInfo(int nChainPos = 0, float fPieceDeathDelay = 0, bool bForceHit = false, bool bIndirectHit = false, bool bSpreadFrosting = false, bool bUserHit = false)
		{
			m_nChainPos = nChainPos;
			m_fPieceDeathDelay = fPieceDeathDelay;
			m_bForceHit = bForceHit;
			m_bIndirectHit = bIndirectHit;
			m_bSpreadFrosting = bSpreadFrosting;
			m_bUserHit = bUserHit;
			m_bForceNoSideHits = false;
			m_eSource = Source.Normal;
			m_bHackDoNotCaseHit = false;
			m_eOverrideDieMode = PuzzlePiece.eDieModes.none;
		}
		/// <summary>
		/// Copies every field; being a struct, plain assignment would copy the same values.
		/// </summary>
		public HitInfo(HitInfo hitInfo)
		{
			m_nChainPos = hitInfo.m_nChainPos;
			m_fPieceDeathDelay = hitInfo.m_fPieceDeathDelay;
			m_bForceHit = hitInfo.m_bForceHit;
			m_bIndirectHit = hitInfo.m_bIndirectHit;
			m_bSpreadFrosting = hitInfo.m_bSpreadFrosting;
			m_bUserHit = hitInfo.m_bUserHit;
			m_bForceNoSideHits = hitInfo.m_bForceNoSideHits;
			m_eSource = hitInfo.m_eSource;
			m_bHackDoNotCaseHit = hitInfo.m_bHackDoNotCaseHit;
			m_eOverrideDieMode = hitInfo.m_eOverrideDieMode;
		}
	}

	/// <summary>
	/// Animates everything on a conveyor board spot toward the next cell and then registers the
	/// spot at its new coordinates. Neighbouring cells use a straight two-point move. Cells more
	/// than one path step apart use four points: out through the exit side and in through the entry
	/// side, with the scale going from one to minus one and back.
	/// </summary>
	private class ConveyorHelper
	{
		private List<Transform> m_Trans;
		private List<Vector2> m_Locals;
		private List<Vector3> m_Scales;
		private CRPair crTarget;
		private BoardSpot bs;
		private BoardSpot bsTarget;
		public ConveyorHelper(Transport.data d)
		{
			bs = d.boardCell.boardSpot;
			bsTarget = d.next.boardCell.boardSpot;
			crTarget = bsTarget.coordinates;
			m_Trans = bs.GetAllTransforms();
			CRPair crDd = crTarget - bs.coordinates;
			if (crDd.pathDist > 1)
			{
				CRPair crOut = d.crOut;
				CRPair crIn = d.next.crIn;
				m_Locals = new List<Vector2> { bs.localPosition, Puzzle.get.CalcPos(bs.coordinates + crOut), Puzzle.get.CalcPos(crTarget - crIn), bsTarget.localPosition };
				m_Scales = new List<Vector3> { Vector3.one, -Vector3.one, -Vector3.one, Vector3.one };
			}
			else
			{
				m_Locals = new List<Vector2> { bs.localPosition, bsTarget.localPosition };
			}

		}

		private void SetAll(Vector2 vLocal)
		{
			foreach (Transform t in m_Trans)
			{
				t.localPosition = new Vector3(vLocal.x, vLocal.y, t.localPosition.z);
			}
		}

		private void SetAll(Vector2 vLocal, Vector3 vScale)
		{
			foreach (Transform t in m_Trans)
			{
				t.localPosition = new Vector3(vLocal.x, vLocal.y, t.localPosition.z);
				t.localScale = vScale;
			}
		}

		public void Move(float fRatio)
		{
			if (m_Locals.Count == 2)
			{
				Vector2 vLocal = Vector2.Lerp(m_Locals[0], m_Locals[1], fRatio);
				SetAll(vLocal);
			}
			else
			{
				// For fRatio in 0..1, values below one half pick segment 0 and values above it
				// pick segment 2. The same fRatio is used inside the segment, for example 0.25
				// lerps locals 0 to 1 and gives scale 0.5, while 0.75 lerps locals 2 to 3.
				int n = Mathf.RoundToInt(fRatio) << 1;

				Vector2 vLocal = Vector2.Lerp(m_Locals[n], m_Locals[n + 1], fRatio);
				Vector3 vScale = Vector3.Lerp(m_Scales[n], m_Scales[n + 1], fRatio);
				SetAll(vLocal, vScale);
			}
		}

		/// <summary>
		/// Registers the spot at the target coordinates, then snaps all transforms to
		/// bs.localPosition with unit scale, undoing any flip.
		/// </summary>
		public void Finish()
		{
			Puzzle.get.SetBoardSpot(bs, crTarget);
			SetAll(bs.localPosition, Vector3.one);
		}
	}

	#region pathing
	/// <summary>
	/// A search node: costFromStart counts steps taken, costToTarget is the heuristic, and parent
	/// links back toward the start.
	/// </summary>
	private class Node
	{
		public int totalCost { get { return costToTarget + costFromStart; } }
		public int costToTarget = 0;
		public int costFromStart = 0;
		public BoardSpot bs = null;
		public Node parent = null;
		public bool open = false;
	}

	/// <summary>
	/// Never returns 0, so the sorted list never sees duplicate keys, even for equal costs. Higher
	/// totals sort first, which leaves the cheapest node at the end.
	/// </summary>
	private class NodeComparer : IComparer<Node>
	{
		public int Compare(Node n0, Node n1)
		{
			return n0.totalCost <= n1.totalCost ? 1 : -1;
		}
	}

	/// <summary>
	/// All nodes are made up front. If a search touches more than MAX_PATHING_NODES spots,
	/// CreateNode pops an empty stack and throws.
	/// </summary>
	private void InitPathing()
	{
		m_nodePool = new Stack<Node>(MAX_PATHING_NODES);
		for (int i = 0; i < MAX_PATHING_NODES; ++i)
		{
			m_nodePool.Push(new Node());
		}

		m_usedNodes = new Stack<Node>(MAX_PATHING_NODES);
		m_openList = new SortedList<Node, Node>(MAX_PATHING_NODES, new NodeComparer());
		m_boardSpotToNode = new Dictionary<BoardSpot, Node>(MAX_PATHING_NODES);
	}

	/// <summary>
	/// Best-first search from crStart. It fills path from the node with the lowest heuristic back
	/// to the start, so the list runs target-first, and it returns that node's heuristic. With the
	/// default cost this is 0 when the target is reached and positive when only the nearest
	/// reachable spot was found.
	/// </summary>
	public int CalcPath(
		CRPair crStart,
		CRPair crTarget,
		List<BoardSpot> path,
		CanPath canPathFunc = null,
		CostToTarget costToTargetFunc = null)
	{
		// apply defaults
		canPathFunc = canPathFunc ?? DefaultCanPath;
		costToTargetFunc = costToTargetFunc ?? DefaultCostToTarget;

		// setup local variables
		path.Clear();
		Node bestSearchNode = null;
		BoardSpot bsStart = GetBoardSpot(crStart);
		BoardSpot bsTarget = GetBoardSpot(crTarget);

		// Default example: from (0,0) to (3,4) the start heuristic is floor(sqrt(9+16)) = 5.
		int nInitialCostToTarget = costToTargetFunc(bsStart, bsTarget);
		Node start = CreateNode();
		start.costToTarget = nInitialCostToTarget;
		start.costFromStart = 0;
		start.bs = bsStart;
		start.parent = null;
		m_openList.Add(start, start);
		m_boardSpotToNode.Add(start.bs, start);

		while (m_openList.Count > 0)
		{
			// take the cheapest node off the end of the open list
			int nCurrentIndex = m_openList.Count - 1;
			Node currentNode = m_openList.Values[nCurrentIndex];
			BoardSpot currentBs = currentNode.bs;
			m_openList.RemoveAt(nCurrentIndex);
			// Tracking the lowest heuristic means an unreachable target still yields a path to the
			// closest spot found.
			if (bestSearchNode == null || currentNode.costToTarget < bestSearchNode.costToTarget)
			{
				bestSearchNode = currentNode;
			}
			if (currentBs.coordinates == crTarget)
			{
				break;
			}

			for (int index = 0; index < CRPair.m_Sides.Count; ++index)
			{
				// get the neighbor and check to see if it's valid
				BoardSpot neighbor = GetBoardSpot(currentBs.coordinates + CRPair.m_Sides[index]);
				// A null spot lies outside the grid, and the pass function can reject any other
				// step.
				if (neighbor == null || !canPathFunc(currentBs, neighbor))
				{
					continue;
				}

				// find or create a node for the neighbor
				Node neighborNode = null;
				int neighborCostFromStart = currentNode.costFromStart + 1;  // each step moves one tile
				if (m_boardSpotToNode.TryGetValue(neighbor, out neighborNode))
				{
					// check to see if we have a shorter path
					if (neighborCostFromStart >= neighborNode.costFromStart)
					{
						continue;
					}
					neighborNode.costFromStart = neighborCostFromStart;

					// node is indexed by total cost and we're changing one for which we need to lookup, who could have predicted...
					if (neighborNode.open)
					{
						int oldNeighborIndex = m_openList.IndexOfValue(neighborNode);
						m_openList.RemoveAt(oldNeighborIndex);
					}
				}
				else
				{
					// create a new node for the neighbor
					int neighborCostToTarget = costToTargetFunc(neighbor, bsTarget);
					neighborNode = CreateNode();
					neighborNode.costToTarget = neighborCostToTarget;
					neighborNode.bs = neighbor;
					neighborNode.costFromStart = neighborCostFromStart;
					m_boardSpotToNode.Add(neighborNode.bs, neighborNode);
				}

				// parent the neighbor to the current node and add it to the openlist (sorted list sorts by key)
				neighborNode.parent = currentNode;
				neighborNode.open = true;
				m_openList.Add(neighborNode, neighborNode);
			}
		}

		// assemble the path
		for (Node pathNode = bestSearchNode; pathNode != null; pathNode = pathNode.parent)
		{
			path.Add(pathNode.bs);
		}
		// Returns every node to the pool and clears the lookups, so the next CalcPath starts
		// empty; reused nodes keep stale fields until reassigned.
		ReleaseNodes();
		return bestSearchNode.costToTarget;
	}

	/// <summary>
	/// Any on-board spot is passable, whatever piece or blocker it holds.
	/// </summary>
	public bool DefaultCanPath(BoardSpot bsFrom, BoardSpot bsTo)
	{
		return !bsTo.offBoard;
	}

	public int DefaultCostToTarget(BoardSpot bsFrom, BoardSpot bsTarget)
	{
		return CalcCostToTarget(bsFrom.coordinates, bsTarget.coordinates);
	}

	private Node CreateNode()
	{
		Node node = m_nodePool.Pop();
		m_usedNodes.Push(node);
		return node;
	}

	private void ReleaseNodes()
	{
		m_boardSpotToNode.Clear();
		m_openList.Clear();
		while (m_usedNodes.Count > 0)
		{
			m_nodePool.Push(m_usedNodes.Pop());
		}
	}

	/// <summary>
	/// Floored straight-line distance: (0,0) to (3,4) gives 5, and a diagonal neighbour gives
	/// floor(1.414) = 1.
	/// </summary>
	private int CalcCostToTarget(CRPair crStart, CRPair crTarget)
	{
		int nCol = crTarget.col - crStart.col;
		int nRow = crTarget.row - crStart.row;
		return Mathf.FloorToInt(Mathf.Sqrt(nCol * nCol + nRow * nRow));
	}
	#endregion pathing
}
