using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's viper: the board spots the level's ViperData names are held by the viper (BoardSpot.m_Viper,
/// a blocker); a hit beside one raises ViperHitEvent. It is one of the puzzle's next-move operations: after the
/// player's move the viper reacts. Hit, it does what the hit part's ViperHitBehavior says (the head's or the
/// body's: shrink, flee, move); missed, it grows (m_GrowOnMiss) and/or moves (m_MoveOnMiss), a step at a time,
/// m_TimeBetweenMoves apart. Its head enters a side spot that nothing holds, eating the piece there when
/// m_EatTiles; the spot its tail leaves is free again. With m_SmartMove it takes the way that leaves it the most
/// moves over the next m_MovesToLookAhead (ViperState compares the ways it looks at, ViperMoveOperation undoes
/// them); otherwise any free way. The player sees it as PuzzleLevelGameRes' head (m_ViperHead) and a body segment
/// (m_ViperBody) on each of its spots, moved with it.
/// </summary>
public class ViperManager : MonoBehaviour
{
	public class ViperHitEvent : ZGameEvent
	{
		public ViperHitEvent(CRPair cr, CRPair.eRelatives eDirection)
		{
			coordinates = cr;
			direction = eDirection;
		}

		public CRPair coordinates { get; private set; }
		public CRPair.eRelatives direction { get; private set; }
	}

	private static readonly CRPair.eRelatives[] s_Directions =
	{
		CRPair.eRelatives.top, CRPair.eRelatives.right, CRPair.eRelatives.bottom, CRPair.eRelatives.left
	};

	private ZEventBank m_EventBank;

	// The viper as it lies: its head, its body from the neck to the tail, and the way its head points.
	private ViperObject m_Head;
	private readonly List<ViperObject> m_Body = new List<ViperObject>();
	private CRPair.eRelatives m_DirectionFacing = CRPair.eRelatives.notAdjacent;

	// What the player sees of it: the head's object and the body's segments, from the neck to the tail.
	private GameObject m_HeadObject;
	private readonly List<GameObject> m_BodyObjects = new List<GameObject>();

	// The hits of the player's move: whether it was hit, on its head, and the spot of the last hit's match.
	private bool m_bHit;
	private bool m_bHeadHit;
	private CRPair m_HitFrom;

	public ViperData viperData { get; private set; }

	void OnEnable()
	{
		m_EventBank = new ZEventBank(ZEventBank.Listener<ViperHitEvent>(OnViperHit));
	}

	void OnDisable()
	{
		if (m_EventBank != null)
		{
			m_EventBank.RemoveAll();
			m_EventBank = null;
		}
	}

	// m_Coordinates lists the viper from its head to its tail: the first spot is the head, the others its body in
	// order. The head faces away from its neck.
	public void Initilize(ViperData data)
	{
		viperData = data;
		m_Head = null;
		m_Body.Clear();
		m_DirectionFacing = CRPair.eRelatives.notAdjacent;
		m_bHit = false;
		m_bHeadHit = false;
		if (data == null || data.m_Coordinates == null)
		{
			return;
		}

		foreach (string sCoordinate in data.m_Coordinates)
		{
			BoardSpot bs = Puzzle.get.GetBoardSpot(new CRPair(sCoordinate));
			if (bs != null && !bs.offBoard)
			{
				bs.m_Viper = true;
				if (m_Head == null)
				{
					m_Head = new ViperObject(bs);
				}
				else
				{
					m_Body.Add(new ViperObject(bs));
				}
			}
		}

		if (m_Head != null && m_Body.Count > 0)
		{
			m_DirectionFacing = (m_Head.BoardSpot.coordinates - m_Body[0].BoardSpot.coordinates).Relative();
		}
		if (m_Head != null)
		{
			PlaceSegments();
		}
	}

	// Puts the head's object on the head's spot and a body segment on each of the body's spots: one built for each spot
	// it grew onto, one taken off the board for each spot it left.
	private void PlaceSegments()
	{
		PuzzleLevelGameRes pRes = Puzzle.get.puzzleLevelGameRes;
		if (m_HeadObject == null)
		{
			m_HeadObject = Prefabber.Build(pRes.m_ViperHead, Puzzle.get.transform, true);
		}
		m_HeadObject.transform.localPosition = m_Head.BoardSpot.localPosition;
		while (m_BodyObjects.Count < m_Body.Count)
		{
			m_BodyObjects.Add(Prefabber.Build(pRes.m_ViperBody, Puzzle.get.transform, true));
		}
		while (m_BodyObjects.Count > m_Body.Count)
		{
			ZDestroy.Destroy(m_BodyObjects[m_BodyObjects.Count - 1]);
			m_BodyObjects.RemoveAt(m_BodyObjects.Count - 1);
		}
		for (int i = 0; i < m_Body.Count; ++i)
		{
			m_BodyObjects[i].transform.localPosition = m_Body[i].BoardSpot.localPosition;
		}
	}

	// The direction is the way from the matched piece to the viper's spot.
	void OnViperHit(ViperHitEvent e)
	{
		if (m_Head == null)
		{
			return;
		}

		m_bHit = true;
		m_bHeadHit |= e.coordinates == m_Head.BoardSpot.coordinates;
		m_HitFrom = (e.direction == CRPair.eRelatives.notAdjacent) ? e.coordinates : e.coordinates - CRPair.GetRelative(e.direction);
	}

	public void AttachNextMoveOperation(PuzzleNextMoveOperation pNextMoveOperation)
	{
		pNextMoveOperation.m_pDelegatePerform += PerformNextMoveOperation;
	}

	private void PerformNextMoveOperation(PuzzleNextMoveOperation pNextMoveOperation)
	{
		if (m_Head == null)
		{
			return;
		}

		StartCoroutine(crViperSequence(pNextMoveOperation));
	}

	IEnumerator crViperSequence(PuzzleNextMoveOperation pNextMoveOperation)
	{
		pNextMoveOperation.AddHold();

		List<ViperMoveTypes> pSteps = new List<ViperMoveTypes>();
		if (m_bHit)
		{
			ViperHitBehavior pBehavior = m_bHeadHit ? viperData.m_HeadHitBehavior : viperData.m_BodyHitBehavior;
			if (pBehavior != null)
			{
				if (pBehavior.m_ShrinkOnHit)
				{
					pSteps.Add(ViperMoveTypes.Shrink);
				}
				if (pBehavior.m_FleeOnHit)
				{
					AddSteps(pSteps, ViperMoveTypes.Flee, pBehavior.m_FleeDist);
				}
				if (pBehavior.m_MoveOnHit)
				{
					AddSteps(pSteps, ViperMoveTypes.Move, viperData.m_MoveAmount);
				}
			}
		}
		else if (Puzzle.get.moveCompleteEvent != null)	// a move was made (not the round's start) and missed it
		{
			if (viperData.m_GrowOnMiss)
			{
				pSteps.Add(ViperMoveTypes.Grow);
			}
			if (viperData.m_MoveOnMiss)
			{
				AddSteps(pSteps, ViperMoveTypes.Move, viperData.m_MoveAmount);
			}
		}
		m_bHit = false;
		m_bHeadHit = false;

		foreach (ViperMoveTypes eStep in pSteps)
		{
			yield return new WaitForSeconds(viperData.m_TimeBetweenMoves);

			if (eStep == ViperMoveTypes.Shrink)
			{
				if (m_Body.Count + 1 > Mathf.Max(1, viperData.m_MinSize))
				{
					DoMove(ViperMoveTypes.Shrink, (BodyBeforeTail().BoardSpot.coordinates - Tail().BoardSpot.coordinates).Relative());
					PlaceSegments();
				}
				continue;
			}

			List<CRPair.eRelatives> pWays = ChooseWays(eStep);
			if (pWays.Count > 0)
			{
				DoMove(eStep, pWays[PuzzleRandomNumberSequence.Get().Range(0, pWays.Count)]);
				PlaceSegments();
				if (viperData.m_EatTiles && m_Head.BoardSpot.puzzlePiece != null)
				{
					m_Head.BoardSpot.puzzlePiece.Die(PuzzlePieceDestroyed.types.burned);
				}
			}
		}

		pNextMoveOperation.RemoveHold();
	}

	private static void AddSteps(List<ViperMoveTypes> pSteps, ViperMoveTypes eType, int nCount)
	{
		for (int i = 0; i < nCount; ++i)
		{
			pSteps.Add(eType);
		}
	}

	// The ways the head may take for this step: a flight takes those furthest from the hit's match; a smart move
	// those that leave the most moves ahead; otherwise every free way.
	private List<CRPair.eRelatives> ChooseWays(ViperMoveTypes eType)
	{
		List<CRPair.eRelatives> pWays = new List<CRPair.eRelatives>();
		List<int> pScores = new List<int>();
		Dictionary<ViperState, int> pKnown = new Dictionary<ViperState, int>();
		foreach (CRPair.eRelatives eDirection in s_Directions)
		{
			if (!CanEnter(NextSpot(eDirection)))
			{
				continue;
			}

			int nScore = 0;
			if (eType == ViperMoveTypes.Flee)
			{
				nScore = NextSpot(eDirection).coordinates.distance2(m_HitFrom);
			}
			else if (viperData.m_SmartMove)
			{
				CRPair.eRelatives eFacing = m_DirectionFacing;
				ViperMoveOperation pMove = DoMove(eType, eDirection);
				nScore = CountMovesAhead(viperData.m_MovesToLookAhead - 1, pKnown);
				UndoMove(pMove);
				m_DirectionFacing = eFacing;
			}
			pWays.Add(eDirection);
			pScores.Add(nScore);
		}

		if (pScores.Count == 0)
		{
			return pWays;
		}
		int nBest = Mathf.Max(pScores.ToArray());
		List<CRPair.eRelatives> pBest = new List<CRPair.eRelatives>();
		for (int i = 0; i < pWays.Count; ++i)
		{
			if (pScores[i] == nBest)
			{
				pBest.Add(pWays[i]);
			}
		}
		return pBest;
	}

	// How many of the next nMoves moves the viper can make from where it lies. pKnown holds the states already
	// looked at with the moves found from them: one known to allow at least nMoves is not looked at again.
	private int CountMovesAhead(int nMoves, Dictionary<ViperState, int> pKnown)
	{
		if (nMoves <= 0)
		{
			return 0;
		}

		ViperState pState = new ViperState(m_Body, m_Head, m_DirectionFacing);
		int nKnown;
		if (pKnown.TryGetValue(pState, out nKnown) && nKnown >= nMoves)
		{
			return nMoves;
		}

		int nBest = 0;
		foreach (CRPair.eRelatives eDirection in s_Directions)
		{
			if (nBest >= nMoves)
			{
				break;
			}
			if (!CanEnter(NextSpot(eDirection)))
			{
				continue;
			}

			CRPair.eRelatives eFacing = m_DirectionFacing;
			ViperMoveOperation pMove = DoMove(ViperMoveTypes.Move, eDirection);
			nBest = Mathf.Max(nBest, 1 + CountMovesAhead(nMoves - 1, pKnown));
			UndoMove(pMove);
			m_DirectionFacing = eFacing;
		}

		pKnown[pState] = nBest;
		return nBest;
	}

	// A spot the head may enter: on the board, in view, and held by nothing (the viper itself, a blocker, ice, a case).
	private static bool CanEnter(BoardSpot bs)
	{
		return bs != null && !bs.offBoard && !bs.isScrollClipped && !bs.blocked && !bs.encased;
	}

	private BoardSpot NextSpot(CRPair.eRelatives eDirection)
	{
		return Puzzle.get.GetBoardSpot(m_Head.BoardSpot.coordinates + CRPair.GetRelative(eDirection));
	}

	private ViperObject Tail()
	{
		return (m_Body.Count > 0) ? m_Body[m_Body.Count - 1] : m_Head;
	}

	private ViperObject BodyBeforeTail()
	{
		return (m_Body.Count > 1) ? m_Body[m_Body.Count - 2] : m_Head;
	}

	// Move, Flee: the head enters the spot that way, the tail leaves its spot. Grow: the head enters, the tail stays.
	// Shrink: the tail leaves (eDirection is the way it draws in). The operation returned holds the way that undoes it.
	private ViperMoveOperation DoMove(ViperMoveTypes eType, CRPair.eRelatives eDirection)
	{
		CRPair.eRelatives eUndoDirection = CRPair.GetOppositeRelative(eDirection);
		if (eType != ViperMoveTypes.Shrink)
		{
			BoardSpot bs = NextSpot(eDirection);
			bs.m_Viper = true;
			m_Body.Insert(0, m_Head);
			m_Head = new ViperObject(bs);
			m_DirectionFacing = eDirection;
		}
		if (eType != ViperMoveTypes.Grow)
		{
			ViperObject pTail = Tail();
			m_Body.RemoveAt(m_Body.Count - 1);
			pTail.BoardSpot.m_Viper = false;
			eUndoDirection = (pTail.BoardSpot.coordinates - Tail().BoardSpot.coordinates).Relative();
		}
		return new ViperMoveOperation(eType, eDirection, eUndoDirection);
	}

	// Puts the viper back as it lay before the operation (but for the way it faced, which the caller keeps).
	private void UndoMove(ViperMoveOperation pMove)
	{
		if (pMove.m_MoveType != ViperMoveTypes.Grow)
		{
			BoardSpot bs = Puzzle.get.GetBoardSpot(Tail().BoardSpot.coordinates + CRPair.GetRelative(pMove.m_UndoMoveDirection));
			bs.m_Viper = true;
			m_Body.Add(new ViperObject(bs));
		}
		if (pMove.m_MoveType != ViperMoveTypes.Shrink)
		{
			m_Head.BoardSpot.m_Viper = false;
			m_Head = m_Body[0];
			m_Body.RemoveAt(0);
		}
	}
}
