/*
 * Tracks the gameplay state of one board position: layered obstacle counters (block, jelly,
 * frosting, paint, case, basket, lock wall), the piece sitting on it, and a prefab instance for
 * each counter, rebuilt through SetMod from the PuzzleLevelGameRes arrays. The constructor merges
 * the shared board mods with per-cell overrides before building its BoardCell. Refilling runs per
 * spot: FillInit gives each movable spot a FillTrace, then TryDown and TrySides hand traces to
 * fill children, and NewPPIfNeeded collects traces at fill points. A hit enters through Hit, which
 * gates on CanHitPiece and then hands obstacle damage to AttemptBlockerHits and its
 * TryNormalBlockerHit, TryEvilWallHit and TryLockWallHit helpers. Each change is broadcast as a
 * BoardSpotEvent through ZEventSystem, and hitDestructionRound is compared with the puzzle's
 * destructionRound to limit repeat hits within one round.
 */
using Assets.Pets.Scripts;
using leash.core.logging;
using leash.core.subsystems;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Geometry comes from boardCell, which SetCoordinates can swap, so coordinates, localPosition and
/// transform always follow the current cell while the counters and prefabs stay with this spot.
/// </summary>
public class BoardSpot
{
	private const int LeftIndex = 0;

	private const int RightIndex = 1;

	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "PuzzleBoard");

	private ZEventBank m_EventBank = new ZEventBank();

	private BoardReveal m_BoardReveal;

	/// <summary>
	/// The constructor only allocates this as an empty map; this class never reads or fills it.
	/// </summary>
	public Dictionary<BoardSpot, int> pathDistanceToOtherSpots;

	/// <summary>
	/// Holds 0 or 1 and picks which side TrySides tries first; it flips after every successful side
	/// move, so sideways fills alternate.
	/// </summary>
	private int m_nSide;

	private PuzzlePiece m_PuzzlePiece;

	private Puzzle m_Puzzle;

	private PuzzleLevelGameRes m_PuzzleLevelGameRes;

	/// <summary>
	/// Each m_go field holds the live prefab for the matching counter; SetMod replaces it whenever
	/// the counter changes, and it is null while that counter is zero or less.
	/// </summary>
	public GameObject m_goJelly;

	private GameObject m_goFrosting;

	private GameObject m_goPaint;

	private GameObject m_goCase;

	private GameObject m_goBasket;

	private GameObject m_goLockWall;

	private GameObject m_goNormanLight;

	public GameObject m_goBlock;

	public string print
	{
		get
		{
			return coordinates.print;
		}
	}

	public BoardCell boardCell
	{
		get;
		private set;
	}

	public bool offBoard
	{
		get
		{
			return this.boardCell.offBoard;
		}
	}

	public CRPair coordinates
	{
		get
		{
			return boardCell.coordinates;
		}
	}

	public Vector3 localPosition
	{
		get
		{
			return boardCell.localPosition;
		}
	}

	public Transform transform
	{
		get
		{
			// Off-board spots have no transform, which is why isScrollClipped checks offBoard
			// before reading the position.
			if (offBoard)
			{
				return null;
			}
			return boardCell.transform;
		}
	}

	public GameObject darken
	{
		get
		{
			return boardCell.darken;
		}
	}

	public bool isInIceBlock
	{
		get
		{
			return boardCell.isInIceBlock;
		}
	}

	public bool isCustomFilled
	{
		get
		{
			return boardCell.customFilled;
		}
	}

	public bool hasFillHold
	{
		get
		{
			return boardCell.HasFillHold();
		}
	}

	public bool isInPie
	{
		get
		{
			return boardCell.pie;
		}
	}

	public bool HasTileEater
	{
		get
		{
			return puzzlePiece != null && puzzlePiece.HasMod(PuzzlePieceMod.eTypes.TileEater);
		}
	}

	public bool AllowRightMovement
	{
		get;
		set;
	}

	public bool AllowLeftMovement
	{
		get;
		set;
	}

	/// <summary>
	/// Obstacle counters: a value n shows prefab n - 1 of the matching resource array, and zero
	/// means the layer is absent.
	/// </summary>
	public int m_Block
	{
		get;
		private set;
	}

	public int m_Jelly
	{
		get;
		private set;
	}

	public int m_Frosting
	{
		get;
		private set;
	}

	public int m_Paint
	{
		get;
		private set;
	}

	public int m_Case
	{
		get;
		private set;
	}

	public int m_Basket
	{
		get;
		private set;
	}

	public bool m_Viper
	{
		get;
		set;
	}

	public EvilWall SquirrelWall
	{
		get;
		private set;
	}

	public int m_LockWall
	{
		get;
		private set;
	}

	public NormanLight m_NormanLight
	{
		get;
		private set;
	}

	public bool moveable
	{
		get
		{
			// Example: an empty spot with a case (m_Case 1) is not moveable even with no piece,
			// because encased alone makes the second clause false.
			return (puzzlePiece == null || puzzlePiece.IsMovable) && !(blocked || hasFillHold || encased || IsHit);
		}
	}

	public bool hasJelly
	{
		get
		{
			return m_Jelly > 0;
		}
	}

	public bool hasBlocker
	{
		get
		{
			// Lock walls count only while positive, but any nonzero m_Block counts, so the counter
			// is kept at zero or more by DecrementBlock.
			return m_Viper || m_Block != 0 || SquirrelWall != null || m_LockWall > 0;
		}
	}

	public bool blocked
	{
		get
		{
			return hasBlocker || isInIceBlock || isCustomFilled || isInPie || merging;
		}
	}

	public bool encased
	{
		get
		{
			return m_Case != 0;
		}
	}

	public bool frosted
	{
		get
		{
			return m_Frosting != 0;
		}
	}

	public bool painted
	{
		get
		{
			return m_Paint != 0;
		}
	}

	public bool merging
	{
		get;
		set;
	}

	public GameObject Case
	{
		get
		{
			return m_goCase;
		}
	}

	public bool isScrollClipped
	{
		get
		{
			if (offBoard)
			{
				return false;
			}
			return Puzzle.get.IsScrollClipped(this.transform.position);
		}
	}

	public bool isChainBlock
	{
		get
		{
			// A movable-wall piece only counts here while no lock wall covers the spot.
			return m_Viper || (puzzlePiece != null && puzzlePiece.moveableWall && m_LockWall == 0) || boardCell.isInIceBlock;
		}
	}

	public BoardModsAndPiece bmp
	{
		get;
		private set;
	}

	public PuzzlePiece puzzlePiece
	{
		get
		{
			return m_PuzzlePiece;
		}
		set
		{
			// Exit runs for the old piece before the field changes and Enter runs for the new one,
			// keeping piecesOnBoardspot in step; assigning the current value raises neither.
			if (m_PuzzlePiece != value)
			{
				if (m_PuzzlePiece != null)
				{
					PieceExit(m_PuzzlePiece);
				}
				m_PuzzlePiece = value;
				if (m_PuzzlePiece != null)
				{
					PieceEnter(m_PuzzlePiece);
				}
			}
		}
	}

	public bool IsHit
	{
		get;
		set;
	}

	public HashSet<PuzzlePiece> piecesOnBoardspot
	{
		get;
		private set;
	}

	public Color fxColor
	{
		get;
		private set;
	}

	public bool isConveyorBelt
	{
		get;
		set;
	}

	public bool fillPoint
	{
		get
		{
			return boardCell.fillPoint;
		}
	}

	public int hitDestructionRound
	{
		get;
		private set;
	}

	public List<FillTrace> newPieces
	{
		get;
		private set;
	}

	public FillTrace fillTrace
	{
		get;
		private set;
	}

	private bool needsFill
	{
		get
		{
			return fillTrace != null && fillTrace.needsFill;
		}
	}

	/// <summary>
	/// True when this spot has no trace, still waits to be filled itself, or its trace refuses
	/// another step; in each case it cannot pass a piece on.
	/// </summary>
	private bool cantMove
	{
		get
		{
			return fillTrace == null || fillTrace.needsFill || !fillTrace.canAdd;
		}
	}

	public FillTrace.Step waitStep
	{
		get;
		private set;
	}

	/// <summary>
	/// Needs Puzzle.get to be set up already, since the level resources used by SetAll are read
	/// from it.
	/// </summary>
	public BoardSpot(CRPair cr, BoardModsAndPiece boardModsAndPiece, PuzzleLevel.CellMods cellOverride)
	{
		bmp = boardModsAndPiece;
		PuzzlePieceSet.BoardMods boardMods = null;
		// Overrides are written to the result of Clone rather than to bmp.boardMods directly.
		boardMods = this.bmp.boardMods.Clone();
		if (cellOverride != null)
		{
			// An override value only wins when it is set (nonzero or positive); otherwise the
			// shared board value stands. Holes can only add off-board status, never clear it.
			boardMods.m_Block = ((cellOverride.m_BreakableWall != 0) ? cellOverride.m_BreakableWall : boardMods.m_Block);
			boardMods.m_Jelly = ((cellOverride.m_BoardRevealLayerUnder > 0) ? cellOverride.m_BoardRevealLayerUnder : boardMods.m_Jelly);
			boardMods.m_Case = ((cellOverride.m_Cage > 0) ? cellOverride.m_Cage : boardMods.m_Case);
			boardMods.m_Basket = ((cellOverride.m_DropCollector > 0) ? cellOverride.m_DropCollector : boardMods.m_Basket);
			boardMods.m_LockWall = ((cellOverride.m_BoardRevealLayerOver > 0) ? cellOverride.m_BoardRevealLayerOver : boardMods.m_LockWall);
			if (cellOverride.m_TileSpread > 0)
			{
				boardMods.m_EvilWall = cellOverride.m_TileSpread;
				boardMods.m_EvilWallType = cellOverride.m_TileSpreadType;
			}
			boardMods.m_OffBoard = (boardMods.m_OffBoard || cellOverride.m_IsHole);
		}
		// boardCell must exist before SetAll, because SetMod places each prefab at localPosition,
		// which comes from the cell.
		boardCell = new BoardCell(cr, boardMods, this);
		piecesOnBoardspot = new HashSet<PuzzlePiece>();
		m_Puzzle = Puzzle.get;
		m_PuzzleLevelGameRes = m_Puzzle.puzzleLevelData.PuzzleLevelGameRes;
		m_Block = boardMods.m_Block;
		m_Jelly = boardMods.m_Jelly;
		m_Frosting = boardMods.m_Frosting;
		m_Case = boardMods.m_Case;
		m_Basket = boardMods.m_Basket;
		// m_LockWall is still zero here, so SetAll builds no lock wall; SetLockWallValue below
		// builds it once the real value is known.
		SetAll();
		if (boardMods.m_EvilWall > 0)
		{
			InitializeEvilWall(boardMods.m_EvilWallType);
		}
		SetLockWallValue(boardMods.m_LockWall);
		pathDistanceToOtherSpots = new Dictionary<BoardSpot, int>();
	}

	public void SetCoordinates(CRPair crTarget)
	{
		// Only the cell binding and the piece's coordinates change; counters and prefab instances
		// remain on this spot.
		boardCell = m_Puzzle.GetBoardCell(crTarget);
		if (puzzlePiece != null)
		{
			puzzlePiece.coordinates = crTarget;
		}
	}

	public void Kill()
	{
		m_EventBank.RemoveAll();
	}

	/// <summary>
	/// Only fill points that still need a piece record their trace in newPieces; the list is
	/// created on first use and reset by FillInit.
	/// </summary>
	public bool NewPPIfNeeded()
	{
		if (!fillPoint || !needsFill)
		{
			return false;
		}
		fillTrace.AddBS(this);
		if (newPieces == null)
		{
			newPieces = new List<FillTrace>();
		}
		newPieces.Add(fillTrace);
		return true;
	}

	/// <summary>
	/// Index 0 is the straight fill child and indices 1 and 2 are the sides used by TrySides. A
	/// child is returned only if it needs filling unless bIgnoreNeedsFill is set.
	/// </summary>
	private BoardSpot GetFillChild(int nChildIndex, bool bIgnoreNeedsFill = false)
	{
		BoardCell boardCell = this.boardCell;
		BoardCell boardCell2 = boardCell.fillChildren[nChildIndex];
		if (boardCell2 != null)
		{
			BoardSpot boardSpot = boardCell2.boardSpot;
			if (boardSpot.needsFill || bIgnoreNeedsFill)
			{
				// A teleporting link is refused once the trace has already counted this spot more
				// than once.
				if (boardCell.fillChildTeleports[nChildIndex] && fillTrace.getBSCount(this) > 1)
				{
					return null;
				}
				return boardSpot;
			}
		}
		return null;
	}

	/// <summary>
	/// Swaps traces: the child takes this spot's trace and records the step, and this spot takes
	/// whatever trace the child held. Example: this spot holds T1 and the child T2; afterwards the
	/// child holds T1 and this spot holds T2.
	/// </summary>
	private bool FillToChild(BoardSpot bsChild)
	{
		if (bsChild == null)
		{
			return false;
		}
		FillTrace fillTrace = bsChild.fillTrace;
		bsChild.fillTrace = this.fillTrace;
		waitStep = this.fillTrace.lastStep;
		this.fillTrace.AddBS(bsChild);
		this.fillTrace = fillTrace;
		return true;
	}

	public bool TryDown()
	{
		if (cantMove)
		{
			return false;
		}
		return FillToChild(GetFillChild(0));
	}

	/// <summary>
	/// Passes bIgnoreNeedsFill so the answer only depends on a straight child existing, not on it
	/// being empty.
	/// </summary>
	public bool CanMove(int nChild)
	{
		if (!moveable || cantMove)
		{
			return false;
		}
		return GetFillChild(0, true) != null;
	}

	public bool TrySides()
	{
		if (cantMove)
		{
			return false;
		}
		for (int i = 0; i < 2; i++)
		{
			// Example: with m_nSide 0, the first pass has num 0, child index 1, checked against
			// AllowLeftMovement; the second pass has num 1, index 2, checked against
			// AllowRightMovement. With m_nSide 1 the order reverses.
			int num = i ^ m_nSide;
			BoardSpot boardSpot = GetFillChild(1 + num);
			if (boardSpot != null && (num != 0 || AllowLeftMovement) && (num != 1 || AllowRightMovement))
			{
				FillToChild(boardSpot);
				m_nSide = 1 - m_nSide;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A teleporting straight link counts even when this spot is already filled.
	/// </summary>
	public bool NeedsFillOrTeleports()
	{
		if (needsFill || boardCell.fillChildTeleports[0])
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Must run for each spot before a fill pass; unmovable and off-board spots end with no trace,
	/// which makes cantMove true for them.
	/// </summary>
	public void FillInit()
	{
		newPieces = null;
		waitStep = null;
		if (offBoard || !moveable)
		{
			fillTrace = null;
			return;
		}
		if (puzzlePiece != null)
		{
			// A piece already in the middle of filling keeps its trace so its path continues;
			// otherwise it starts a fresh one.
			fillTrace = ((puzzlePiece.fillTrace == null || !puzzlePiece.fillTrace.isFilling) ? new FillTrace(puzzlePiece) : puzzlePiece.fillTrace);
		}
		else
		{
			fillTrace = new FillTrace(null);
		}
		fillTrace.FillStart(this);
	}

	public List<Transform> GetAllTransforms()
	{
		List<Transform> list = new List<Transform>();
		// Only the jelly and block layers and the piece are gathered; null entries are skipped.
		using (List<GameObject>.Enumerator enumerator = new List<GameObject>
		{
			m_goJelly,
			m_goBlock,
			(!(this.puzzlePiece == null)) ? this.puzzlePiece.gameObject : null
		}.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GameObject current = enumerator.Current;
				if (current != null)
				{
					list.Add(current.transform);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Every call kills each existing layer prefab through SetMod and rebuilds it from the current
	/// counters; a counter of zero passes index -1 and leaves the layer empty.
	/// </summary>
	private void SetAll()
	{
		this.m_goBlock = this.SetMod(this.m_goBlock, this.m_PuzzleLevelGameRes.m_Blockers, this.m_Block - 1);
		this.m_goLockWall = this.SetMod(this.m_goLockWall, this.m_PuzzleLevelGameRes.m_LockWall, this.m_LockWall - 1);
		this.m_goBasket = this.SetMod(this.m_goBasket, this.m_PuzzleLevelGameRes.m_Basket, this.m_Basket - 1);
		this.m_goJelly = this.SetMod(this.m_goJelly, this.m_PuzzleLevelGameRes.m_Jellies, this.m_Jelly - 1);
		this.m_goFrosting = this.SetMod(this.m_goFrosting, this.m_PuzzleLevelGameRes.m_Frosting, this.m_Frosting - 1);
		this.m_goPaint = this.SetMod(this.m_goPaint, this.m_PuzzleLevelGameRes.m_Paint, this.m_Paint - 1);
		this.m_goCase = this.SetMod(this.m_goCase, this.m_PuzzleLevelGameRes.m_Case, this.m_Case - 1);
	}

	/// <summary>
	/// Each neighbor with a wall is paired with the direction from it back to this spot, e.g. the
	/// neighbor below gets Up. Returns null when no neighbor has a wall.
	/// </summary>
	private BoardSpot PlayGrowAnimationFromRandomAvailableBoardSpot()
	{
		Puzzle puzzle = Puzzle.get;
		BoardSpot boardSpot = puzzle.GetBoardSpot(this.coordinates + CRPair.down);
		BoardSpot boardSpot2 = puzzle.GetBoardSpot(this.coordinates + CRPair.up);
		BoardSpot boardSpot3 = puzzle.GetBoardSpot(this.coordinates + CRPair.left);
		BoardSpot boardSpot4 = puzzle.GetBoardSpot(this.coordinates + CRPair.right);
		List<BoardSpot> list = new List<BoardSpot>();
		List<EvilWall.StateTypes> list2 = new List<EvilWall.StateTypes>();
		if (boardSpot != null && boardSpot.SquirrelWall != null)
		{
			list.Add(boardSpot);
			list2.Add(EvilWall.StateTypes.Up);
		}
		if (boardSpot2 != null && boardSpot2.SquirrelWall != null)
		{
			list.Add(boardSpot2);
			list2.Add(EvilWall.StateTypes.Down);
		}
		if (boardSpot3 != null && boardSpot3.SquirrelWall != null)
		{
			list.Add(boardSpot3);
			list2.Add(EvilWall.StateTypes.Left);
		}
		if (boardSpot4 != null && boardSpot4.SquirrelWall != null)
		{
			list.Add(boardSpot4);
			list2.Add(EvilWall.StateTypes.Right);
		}
		if (list.Count == 0)
		{
			return null;
		}
		int index = UnityEngine.Random.Range(0, list.Count);
		BoardSpot boardSpot5 = list[index];
		boardSpot5.SquirrelWall.SetState(list2[index]);
		if (SquirrelWall != null)
		{
			SquirrelWall.PlayGrowEffect();
		}
		return boardSpot5;
	}

	public void InitializeEvilWall(EvilWall.Type eType)
	{
		// Only one wall per spot is expected.
		s_Log.Assert(SquirrelWall == null, "InitializeEvilWall", "Evil Wall already exists on this spot!");
		PuzzleLevelGameRes.EvilWallInfo evilWallInfo = this.m_PuzzleLevelGameRes.GetEvilWallInfo(eType);
		GameObject gameObject = Prefabber.Build(this.m_PuzzleLevelGameRes.m_EvilWallPrefab, this.m_Puzzle.transform);
		SquirrelWall = gameObject.GetComponent<EvilWall>();
		SquirrelWall.SetupEvilWall(this, evilWallInfo);
		gameObject.transform.localPosition = localPosition;
		BoardSpot boardSpot = null;
		// Grow animations are only played once board setup is done; walls placed during setup
		// appear without one.
		if (Puzzle.get.SetupComplete)
		{
			boardSpot = PlayGrowAnimationFromRandomAvailableBoardSpot();
		}
		if (boardSpot != null)
		{
			Puzzle.get.AddPendingEvilWall(gameObject, this.localPosition);
		}
		SendBSEvent(null, BoardSpotEvent.eAction.EvilWallCreated);
		// The spot's stored piece description is cleared so a rebuild does not place a piece under
		// the wall.
		bmp.puzzlePiece = null;
	}

	/// <summary>
	/// Negative values clamp to zero, and nothing happens if the value is unchanged. Example: 2 to
	/// 0 rebuilds the prefab as empty and raises BlockRemoved; 2 to 1 only swaps the prefab.
	/// </summary>
	public void SetLockWallValue(int nValue)
	{
		nValue = Mathf.Max(nValue, 0);
		if (m_LockWall != nValue)
		{
			m_LockWall = nValue;
			this.m_goLockWall = this.SetMod(this.m_goLockWall, this.m_PuzzleLevelGameRes.m_LockWall, this.m_LockWall - 1);
			if (m_LockWall <= 0)
			{
				if (m_LockWall == 0)
				{
					SendBSEvent(null, BoardSpotEvent.eAction.BlockRemoved);
				}
			}
		}
	}

	/// <summary>
	/// These setters store the value as given and rebuild only their own layer; they raise no
	/// events.
	/// </summary>
	public void SetCaseValue(int caseValue)
	{
		this.m_Case = caseValue;
		this.m_goCase = this.SetMod(this.m_goCase, this.m_PuzzleLevelGameRes.m_Case, this.m_Case - 1);
	}

	public void SetWrapperValue(int wrapperValue)
	{
		m_Jelly = wrapperValue;
		this.m_goJelly = this.SetMod(this.m_goJelly, this.m_PuzzleLevelGameRes.m_Jellies, this.m_Jelly - 1);
	}

	public void SetBreakableWallValue(int wallValue)
	{
		m_Block = wallValue;
		this.m_goBlock = this.SetMod(this.m_goBlock, this.m_PuzzleLevelGameRes.m_Blockers, this.m_Block - 1);
	}

	/// <summary>
	/// Builds only once, always from the first prefab, and links the light back to this spot.
	/// </summary>
	public void CreateNormanLight()
	{
		if (m_goNormanLight == null)
		{
			m_goNormanLight = SetMod(m_goNormanLight, m_PuzzleLevelGameRes.m_NormanLights, 0);
			m_NormanLight = m_goNormanLight.GetComponent<NormanLight>();
			m_NormanLight.SetBoardSpot(this);
		}
	}

	private GameObject SetMod(GameObject goMod, GameObject[] goModPrefabs, int nIndex)
	{
		// Any existing instance is told to die before a replacement is built, so at most one
		// instance per layer is live.
		if (goMod != null)
		{
			SendDie(goMod);
		}
		GameObject gameObject = null;
		if (nIndex >= 0)
		{
			gameObject = Prefabber.Build(goModPrefabs.Clamp(nIndex), this.m_Puzzle.transform);
			gameObject.transform.localPosition = localPosition;
		}
		return gameObject;
	}

	private void SendDie(GameObject go)
	{
		// Every layer prefab must carry a PuzzleBoardMod.
		PuzzleBoardMod component = go.GetComponent<PuzzleBoardMod>();
		s_Log.Assert(component != null, "SendDie", "Needs component PuzzleBoardMod", go);
		component.Die();
	}

	private void SendBSEvent(GameObject pf, BoardSpotEvent.eAction eAction)
	{
		ZEventSystem.Raise(new BoardSpotEvent(this, pf, eAction));
	}

	/// <summary>
	/// Example: m_Case 2 hit once gives 1 and a CaseHit event; a second hit reaches 0, removes the
	/// prefab and raises remove. Hits larger than the value clamp to 0.
	/// </summary>
	public void CaseHit(int nCount)
	{
		if (this.m_Case > 0)
		{
			GameObject gameObject = this.m_PuzzleLevelGameRes.m_Case[0];
			this.m_Case -= nCount;
			SendBSEvent(gameObject, BoardSpotEvent.eAction.CaseHit);
			// While a light objective is active, hitting a case marks the light as handled this
			// round.
			if (ObjectiveManager.get.IsAnyActiveObjectiveNormanLight && this.m_NormanLight != null)
			{
				this.m_NormanLight.LitRound = Puzzle.get.m_NormanLightManager.LightRound;
			}
			if (this.m_Case <= 0)
			{
				this.m_Case = 0;
				this.m_goCase = this.SetMod(this.m_goCase, this.m_PuzzleLevelGameRes.m_Case, -1);
				SendBSEvent(gameObject, BoardSpotEvent.eAction.remove);
			}
		}
	}

	/// <summary>
	/// Only an unfrosted spot can gain frosting, and the counter is capped at 1.
	/// </summary>
	public void SpreadFrosting(int nCount = 1)
	{
		if (this.m_Frosting <= 0)
		{
			GameObject gameObject = this.m_PuzzleLevelGameRes.m_Frosting[0];
			this.m_Frosting += nCount;
			SendBSEvent(gameObject, BoardSpotEvent.eAction.SpreadFrosting);
			if (this.m_Frosting > 0)
			{
				this.m_Frosting = 1;
				this.m_goFrosting = this.SetMod(this.m_goFrosting, this.m_PuzzleLevelGameRes.m_Frosting, this.m_Frosting - 1);
				SendBSEvent(gameObject, BoardSpotEvent.eAction.remove);
			}
		}
	}

	/// <summary>
	/// Paint is added only while a paint objective is active, and never goes above 1.
	/// </summary>
	public void Paint()
	{
		if (ObjectiveManager.get.IsAnyActiveObjectivePaint)
		{
			if (m_Paint <= 0)
			{
				GameObject gameObject = m_PuzzleLevelGameRes.m_Paint[0];
				m_Paint++;
				SendBSEvent(gameObject, BoardSpotEvent.eAction.PaintCreated);
				if (m_Paint > 0)
				{
					m_Paint = 1;
					this.m_goPaint = this.SetMod(this.m_goPaint, this.m_PuzzleLevelGameRes.m_Paint, this.m_Paint - 1);
					SendBSEvent(gameObject, BoardSpotEvent.eAction.remove);
				}
			}
		}
	}

	public void TempSetBoardReveal(BoardReveal pBoardReveal)
	{
		m_BoardReveal = pBoardReveal;
	}

	public void TempUpdateBoardReveal()
	{
		if (m_BoardReveal != null)
		{
			m_BoardReveal.BoardSpotUpdated(this);
		}
	}

	public bool TempContainsBoardReveal()
	{
		return m_BoardReveal != null;
	}

	public bool ContainsBoardReveal()
	{
		return m_BoardReveal != null;
	}

	/// <summary>
	/// The first hit in a destruction round passes; a repeat hit in the same round, or any hit on a
	/// scroll-clipped spot, passes only when forced.
	/// </summary>
	public bool HitCheck(bool forceHit)
	{
		if (this.hitDestructionRound == m_Puzzle.destructionRound)
		{
			return forceHit;
		}
		if (isScrollClipped)
		{
			return forceHit;
		}
		return true;
	}

	public bool CanHitPiece(bool forceHit = false)
	{
		// Dropper pieces are never hit.
		return HitCheck(forceHit) && !hasBlocker && !encased && !isInIceBlock && (puzzlePiece == null || !puzzlePiece.IsDropper);
	}

	public bool Hit(Puzzle.HitInfo hitInfo, bool forceHit = false)
	{
		bool bSpreadFrosting = hitInfo.m_bSpreadFrosting;
		if (isInIceBlock)
		{
			SendBSEvent(null, BoardSpotEvent.eAction.IceBlockHit);
			return false;
		}
		// Only direct hits apply effects, and chain-blocking spots only take them when encased.
		bool flag = !hitInfo.m_bIndirectHit && (!isChainBlock || encased);
		bool result = CanHitPiece(forceHit);
		if (flag)
		{
			// Jelly, frosting, paint and lights change only if the piece itself could be hit;
			// blockers are still attempted below either way.
			if (result && !m_Viper)
			{
				if (m_Jelly > 0)
				{
					GameObject gameObject = this.m_PuzzleLevelGameRes.m_Jellies[0];
					SendBSEvent(gameObject, BoardSpotEvent.eAction.hit);
					m_Jelly = Mathf.Max(m_Jelly - 1, 0);
					if (m_Jelly <= 0)
					{
						SendBSEvent(gameObject, BoardSpotEvent.eAction.remove);
					}
					SetAll();
				}
				if (!offBoard)
				{
					if (bSpreadFrosting)
					{
						SpreadFrosting();
					}
					Paint();
					SetNormanLightState(hitInfo);
				}
			}
			AttemptBlockerHits(hitInfo, hitInfo.m_bIndirectHit, CRPair.eRelatives.notAdjacent);
			// The case and the board reveal are only reached once no blocker remains on top.
			if (!hasBlocker)
			{
				TempUpdateBoardReveal();
				if (!hitInfo.m_bHackDoNotCaseHit)
				{
					CaseHit(1);
				}
			}
			// Marks the spot so later hits this round fail HitCheck unless forced.
			hitDestructionRound = m_Puzzle.destructionRound;
		}
		return result && !m_Viper;
	}

	public void PostHit(PuzzlePiece pp, Puzzle.HitInfo hitInfo)
	{
	}

	/// <summary>
	/// Returns true when a blocker or ice absorbed the hit. For indirect hits, flag limits which
	/// sources can hurt normal blockers and flag2 which can hurt tile-spread and lock walls; direct
	/// hits allow both.
	/// </summary>
	public bool AttemptBlockerHits(Puzzle.HitInfo hitInfo, bool bIndirectHit, CRPair.eRelatives direction)
	{
		if (isScrollClipped)
		{
			return false;
		}
		bool flag = true;
		bool flag2 = true;
		if (bIndirectHit)
		{
			switch (hitInfo.m_eSource)
			{
			case Puzzle.HitInfo.Source.Normal:
			case Puzzle.HitInfo.Source.ComboAITargeter:
			case Puzzle.HitInfo.Source.ComboColorBombHit:
			case Puzzle.HitInfo.Source.ComboColorChangerHit:
				flag = true;
				break;
			default:
				flag = false;
				break;
			}
			switch (hitInfo.m_eSource)
			{
			case Puzzle.HitInfo.Source.Normal:
			case Puzzle.HitInfo.Source.ComboLineClear:
			case Puzzle.HitInfo.Source.ComboAreaClear:
			case Puzzle.HitInfo.Source.ComboAITargeter:
			case Puzzle.HitInfo.Source.ComboColorBombHit:
			case Puzzle.HitInfo.Source.PowerupHammer:
			case Puzzle.HitInfo.Source.PowerupNormanDash:
			case Puzzle.HitInfo.Source.ComboColorChangerHit:
				flag2 = true;
				break;
			default:
				flag2 = false;
				break;
			}
		}
		if (isInIceBlock)
		{
			SendBSEvent(null, BoardSpotEvent.eAction.IceBlockHit);
			return true;
		}
		// Read before any damage, so it reflects a hit marked earlier in this round.
		bool num = hitDestructionRound == m_Puzzle.destructionRound;
		if (!hasBlocker)
		{
			// With no blocker, an indirect hit only registers the spot with the puzzle as a
			// half-lit light candidate.
			if (hitInfo.m_bIndirectHit)
			{
				Puzzle.get.AddNormanLightHalfLitSpot(this, hitInfo);
			}
			return false;
		}
		if (m_Viper)
		{
			ZEventSystem.Raise(new ViperManager.ViperHitEvent(this.coordinates, direction));
			return true;
		}
		bool flag3 = false;
		if (flag && TryNormalBlockerHit(hitInfo.m_eSource))
		{
			flag3 = true;
		}
		if (flag2)
		{
			if (TryEvilWallHit(hitInfo.m_eSource))
			{
				flag3 = true;
			}
			// A lock wall takes at most one hit per round, except from Normal sources.
			if (!num || hitInfo.m_eSource == Puzzle.HitInfo.Source.Normal)
			{
				if (TryLockWallHit(hitInfo.m_eSource))
				{
					flag3 = true;
				}
			}
		}
		if (flag3)
		{
			hitDestructionRound = m_Puzzle.destructionRound;
		}
		return flag3;
	}

	private bool TryNormalBlockerHit(Puzzle.HitInfo.Source eHitSource)
	{
		bool result = false;
		if (m_Block > 0)
		{
			result = true;
			int nNumHits = 1;
			// This combo source removes all remaining layers at once.
			if (eHitSource == Puzzle.HitInfo.Source.ComboColorChangerPlusColorBombClear)
			{
				nNumHits = m_Block;
			}
			GameObject gameObject = m_PuzzleLevelGameRes.m_Blockers[0];
			SendBSEvent(gameObject, BoardSpotEvent.eAction.hit);
			if (DecrementBlock(nNumHits))
			{
				SendBSEvent(gameObject, BoardSpotEvent.eAction.remove);
				SendBSEvent(gameObject, BoardSpotEvent.eAction.BlockerDestroyed);
				// Once the block is gone, a piece stored in the spot's description is placed back
				// on the board.
				if (bmp.puzzlePiece != null)
				{
					bmp.ClearBlock();
					Puzzle.get.ReplacePiece(this, bmp);
				}
			}
			SetAll();
			TempUpdateBoardReveal();
			puzzlePiece = puzzlePiece;
		}
		return result;
	}

	private bool TryEvilWallHit(Puzzle.HitInfo.Source eHitSource)
	{
		bool result = false;
		if (SquirrelWall != null)
		{
			result = true;
			int num = 1;
			bool flag = false;
			// The combo source deals all hits the wall still needs and also breaks through a case.
			if (eHitSource == Puzzle.HitInfo.Source.ComboColorChangerPlusColorBombClear)
			{
				num = SquirrelWall.GetRequiredHits();
				flag = true;
			}
			if (!encased || flag)
			{
				if (SquirrelWall.TakeHit(num))
				{
					SendBSEvent(null, BoardSpotEvent.eAction.BlockRemoved);
					SendBSEvent(null, BoardSpotEvent.eAction.EvilWallDestroyed);
					SquirrelWall = null;
					if (bmp.puzzlePiece != null)
					{
						bmp.ClearBlock();
						Puzzle.get.ReplacePiece(this, bmp);
					}
				}
			}
			// A case takes one hit alongside any wall hit, or all of its layers with the combo
			// source.
			if (encased)
			{
				int nCount = (!flag) ? 1 : m_Case;
				CaseHit(nCount);
			}
			SetAll();
			puzzlePiece = puzzlePiece;
		}
		return result;
	}

	private bool TryLockWallHit(Puzzle.HitInfo.Source eHitSource)
	{
		bool result = false;
		if (m_LockWall > 0)
		{
			result = true;
			int num = 1;
			if (eHitSource == Puzzle.HitInfo.Source.ComboColorChangerPlusColorBombClear)
			{
				// The combo source leaves at most two layers: 3 takes 2 hits to 1, 5 takes 3 hits
				// to 2, and 1 or 2 clamp to 0.
				if (m_LockWall <= 3)
				{
					num = 2;
				}
				else
				{
					num = m_LockWall - 2;
				}
			}
			GameObject gameObject = m_PuzzleLevelGameRes.m_LockWall[0];
			SendBSEvent(gameObject, BoardSpotEvent.eAction.hit);
			if (DecrementLockWall(num))
			{
				SendBSEvent(gameObject, BoardSpotEvent.eAction.remove);
			}
			// Choice of sound depends on whether the wall is now gone.
			if (m_LockWall == 0)
			{
				SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IAudioManager>().PlaySFX("sfx_wall_dirt_remove", SFXFlags.None);
			}
			else
			{
				SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<IAudioManager>().PlaySFX("sfx_wall_dirt_damage", SFXFlags.None);
			}
			SetAll();
			TempUpdateBoardReveal();
		}
		return result;
	}

	public void SetNormanLightState(Puzzle.HitInfo hitInfo)
	{
		// User and hammer hits light the spot fully when direct; indirect ones advance the light
		// one step, only if not encased and not already lit this round. Other direct hits advance
		// one step, or fully light for the dash source; other indirect hits change nothing.
		if (ObjectiveManager.get.IsAnyActiveObjectiveNormanLight && m_NormanLight != null)
		{
			if (hitInfo.m_bUserHit || hitInfo.m_eSource == Puzzle.HitInfo.Source.PowerupHammer)
			{
				if (hitInfo.m_bIndirectHit)
				{
					if (!encased && m_NormanLight.LitRound < m_Puzzle.m_NormanLightManager.LightRound)
					{
						UpdateNormanLightState();
					}
				}
				else
				{
					m_NormanLight.SetLightState(NormanLight.NormanLightState.Lit);
				}
				m_NormanLight.LitRound = m_Puzzle.m_NormanLightManager.LightRound;
			}
			else if (!hitInfo.m_bIndirectHit)
			{
				if (hitInfo.m_eSource == Puzzle.HitInfo.Source.PowerupNormanDash)
				{
					m_NormanLight.SetLightState(NormanLight.NormanLightState.Lit);
				}
				else
				{
					UpdateNormanLightState();
				}
				m_NormanLight.LitRound = m_Puzzle.m_NormanLightManager.LightRound;
			}
		}
	}

	private void UpdateNormanLightState()
	{
		// Unlit goes to HalfLit and HalfLit to Lit; Lit stays.
		switch (m_NormanLight.LightState)
		{
		case NormanLight.NormanLightState.Unlit:
			m_NormanLight.SetLightState(NormanLight.NormanLightState.HalfLit);
			break;
		case NormanLight.NormanLightState.HalfLit:
			m_NormanLight.SetLightState(NormanLight.NormanLightState.Lit);
			break;
		}
	}

	public void PieceEnter(PuzzlePiece pp)
	{
		piecesOnBoardspot.Add(pp);
		// fxColor follows the most recent entering piece and is not reset on exit.
		this.fxColor = pp.m_FXColor;
	}

	public void PieceExit(PuzzlePiece pp)
	{
		piecesOnBoardspot.Remove(pp);
	}

	/// <summary>
	/// Example: m_Block 2 hit once leaves 1 and returns false; a second hit reaches 0, raises
	/// BlockRemoved and returns true.
	/// </summary>
	private bool DecrementBlock(int nNumHits)
	{
		m_Block = Mathf.Max(m_Block - nNumHits, 0);
		if (m_Block <= 0)
		{
			SendBSEvent(null, BoardSpotEvent.eAction.BlockRemoved);
			return true;
		}
		return false;
	}

	private bool DecrementLockWall(int nNumHits)
	{
		// Clamping and events come from SetLockWallValue.
		SetLockWallValue(m_LockWall - nNumHits);
		return m_LockWall == 0;
	}

	public void SavePieceMods()
	{
		PuzzlePiece puzzlePiece = this.puzzlePiece;
		// Removable mods are detached from the piece and reparented to the puzzle, so they stay in
		// the scene after the piece is removed.
		if (!(puzzlePiece == null))
		{
			PuzzlePieceMod[] componentsInChildren = puzzlePiece.GetComponentsInChildren<PuzzlePieceMod>();
			foreach (PuzzlePieceMod puzzlePieceMod in componentsInChildren)
			{
				if (puzzlePieceMod.m_Removable)
				{
					puzzlePiece.RemoveMod(puzzlePieceMod.m_Type, false);
					puzzlePieceMod.transform.parent = Puzzle.get.transform;
				}
			}
		}
	}

	public PuzzlePieceMod TempBuildInGamePowerupMod(GameObject pf)
	{
		GameObject gameObject = Prefabber.Build(pf, Puzzle.get.transform);
		gameObject.transform.localPosition = localPosition;
		PuzzlePieceMod component = gameObject.GetComponent<PuzzlePieceMod>();
		s_Log.Assert(component != null, "TempBuildInGamePowerupMod", "Prefab doesn't have a PuzzlePieceMod: {0}", pf.name);
		component.prefab = pf;
		component.SetBoardSpot(this);
		// With no piece here, the creation prefab falls back to the last matched prefab of the
		// current selection.
		component.SetCreationSpotPiecePrefab((!(puzzlePiece != null)) ? Puzzle.get.selectedList.LastMatchPrefab : this.puzzlePiece);
		ZEventSystem.Raise(new PuzzlePieceModEvent(pf, PuzzlePieceModEvent.actions.created, this));
		ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.ChainBoosterCreated, true));
		return component;
	}

	/// <summary>
	/// Sorts spots by their current cell coordinates using CRPair's ordering.
	/// </summary>
	public static int ComparisonByCoordinates(BoardSpot a, BoardSpot b)
	{
		return CRPair.Comparison(a.coordinates, b.coordinates);
	}

	public override string ToString()
	{
		return string.Format("{0}: hasPiece={1} coord={2}", GetType(), puzzlePiece != null, coordinates);
	}
}
