/*
 * Builds the board reveals for a level and routes their events to the static BoardReveal methods.
 * Start picks the character and sets the shared wait-for-character flag. BuildAll chooses a random
 * layout, warns about overlapping extents, picks a rotation and random placement per extent,
 * instantiates each prefab and calls Setup. Unrevealed reveals sit in a set until their
 * RevealEvent moves them to a queue, which is drained at once by starting each Collect. Listeners
 * exist only after BuildAll gets past its early returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using leash.core.logging;
using UnityEngine;

public class BoardRevealManager : MonoBehaviour
{
	/// <summary>
	/// Filled by OnBoardRevealRevealEvent and emptied immediately by TryStartCollectAll.
	/// </summary>
	private Queue<BoardReveal> m_PendingCollectQueue;
	private Puzzle_Character m_pCharacter;
	/// <summary>
	/// Only reveals not yet revealed; IsCoordinateHoldingReveal and GetHiddenType query this set.
	/// </summary>
	private HashSet<BoardReveal> m_pRevealsOnBoardSet;
	private ZEventBank m_EventBank;


	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "BoardRevealManager");

	private void Start()
	{
		Puzzle_Character[] characters = ZEnvironment.get.gameObject.GetComponentsInChildren<Puzzle_Character>();
		if (characters.Length > 0)
		{
			m_pCharacter = characters[0];
		}

		// Only these three character components skip waiting; any other character, or none at all,
		// makes reveals wait.
		if (m_pCharacter && (m_pCharacter.GetComponent<Puzzle_Character_Snowball>() || m_pCharacter.GetComponent<Puzzle_Character_Duke>() ||
			m_pCharacter.GetComponent<Puzzle_Character_OrangeThrone>()))
		{
			BoardReveal.SetWaitingForCharacter(false);
		}
		else
		{
			BoardReveal.SetWaitingForCharacter(true);
		}
	}

	private void SetupEvents()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<BoardReveal.RevealEvent>(OnBoardRevealRevealEvent),
			ZEventBank.Listener<BoardReveal.CollectFinishedEvent>(OnBoardRevealCollectFinishedEvent),
			ZEventBank.Listener<ReadyForBoardRevealStateChange>(OnReadyForBoardRevealStateChange),
			ZEventBank.Listener<BoardReveal.FinalCakeEatEvent>(OnFinalCakeEatEvent)
			);
	}

	void OnDisable()
	{
		// The bank stays null when BuildAll returned early.
		if (m_EventBank == null)
		{
			return;
		}

		m_EventBank.RemoveAll();
	}

	public void BuildAll()
	{
		if (Puzzle.get.puzzleLevelData.PuzzleLevel.m_RevealLayouts.Count <= 0)
		{
			return;
		}

		PuzzleLevel.BoardRevealLayout revealLayout = AIUtils.RandomElement(Puzzle.get.puzzleLevelData.PuzzleLevel.m_RevealLayouts, PuzzleRandomNumberSequence.Get());

		if (revealLayout.m_DataList.Count <= 0)
		{
			return;
		}

		m_PendingCollectQueue = new Queue<BoardReveal>();
		m_pRevealsOnBoardSet = new HashSet<BoardReveal>();

		SetupEvents();

		for (int i = 0; i < revealLayout.m_DataList.Count; i++)
		{
			PuzzleLevel.BoardRevealExtentData curData = revealLayout.m_DataList[i];
			CRPair curBoardExtent1 = new CRPair(curData.m_BoardExtent1);
			CRPair curBoardExtent2 = new CRPair(curData.m_BoardExtent2);
			// An empty second extent makes a single-cell rectangle.
			if (string.IsNullOrEmpty(curData.m_BoardExtent2))
			{
				curBoardExtent2 = curBoardExtent1;
			}
			// Min and Max normalise the corners, so the two extents may be given in either order.
			CRPair curMinimumCoordinate = curBoardExtent1.Min(curBoardExtent2);
			CRPair curMaximumCoordinate = curBoardExtent1.Max(curBoardExtent2);

			// Each pair is tested once with inclusive bounds, so columns 0-2 and 2-4 overlap at
			// column 2. An overlap is only logged and the build goes on.
			for (int j = i + 1; j < revealLayout.m_DataList.Count; j++)
			{
				PuzzleLevel.BoardRevealExtentData compareData = revealLayout.m_DataList[j];

				CRPair compareBoardExtent1 = new CRPair(compareData.m_BoardExtent1);
				CRPair compareBoardExtent2 = new CRPair(compareData.m_BoardExtent2);

				if (string.IsNullOrEmpty(compareData.m_BoardExtent2))
				{
					compareBoardExtent2 = compareBoardExtent1;
				}

				CRPair compareMinimumCoordinate = compareBoardExtent1.Min(compareBoardExtent2);
				CRPair compareMaximumCoordinate = compareBoardExtent1.Max(compareBoardExtent2);

				if ((curMinimumCoordinate.row <= compareMaximumCoordinate.row &&
					 curMaximumCoordinate.row >= compareMinimumCoordinate.row) &&
					(curMinimumCoordinate.col <= compareMaximumCoordinate.col &&
					 curMaximumCoordinate.col >= compareMinimumCoordinate.col))
				{
					// Rectangles Overlap
					s_Log.Error("BuildAll", "Reveal Layout Extents overlap! Rectangle 1: {0}, {1} OVERLAPS WITH Rectangle 2: {2}, {3}",
						curBoardExtent1.print, curBoardExtent2.print, compareBoardExtent1.print, compareBoardExtent2.print);
				}
			}

			PuzzleLevelGameRes.BoardRevealInfo info = Puzzle.get.puzzleLevelGameRes.GetRevealInfo(curData.m_Type);

			// Extents are inclusive, hence +1; columns 1 to 3 give a width of 3.
			int cellCountWidth = (curMaximumCoordinate.col - curMinimumCoordinate.col) + 1;
			int cellCountHeight = (curMaximumCoordinate.row - curMinimumCoordinate.row) + 1;

			int revealCellCountWidth = info.m_Width;
			int revealCellCountHeight = info.m_Height;

			// A coin flip is made only when both orientations fit. If only the rotated one fits,
			// it rotates; if neither fits, it stays unrotated and the assert below fires. Example:
			// a region 2 wide and 4 tall with a 3x2 reveal fits only rotated.
			bool rotate = false;
			if (info.m_RotateAllowed && curData.m_RandomRotateIfAllowed)
			{
				bool rotationSuitable = (cellCountWidth >= revealCellCountWidth && cellCountHeight >= revealCellCountHeight);
				bool rotatedSuitable = (cellCountHeight >= revealCellCountWidth && cellCountWidth >= revealCellCountHeight);

				if (rotationSuitable)
				{
					if (rotatedSuitable)
					{
						if (PuzzleRandomNumberSequence.Get().Range(0f, 1f) > .5f)
						{
							rotate = true;
						}
					}
				}
				else if (rotatedSuitable)
				{
					rotate = true;
				}
			}

			if (rotate)
			{
				int swapValue = revealCellCountHeight;
				revealCellCountHeight = revealCellCountWidth;
				revealCellCountWidth = swapValue;
			}

			s_Log.Assert(revealCellCountWidth <= cellCountWidth && revealCellCountHeight <= cellCountHeight, "Setup",
				"For type: {0}, rectangle is too small: {1}, {2}", curData.m_Type.ToString(), curBoardExtent1.print, curBoardExtent2.print);

			// The bound is spare cells plus one; a region 4 wide with a 3-wide reveal passes 2.
			int randomX = PuzzleRandomNumberSequence.Get().Range(0, cellCountWidth - revealCellCountWidth + 1);
			int randomY = PuzzleRandomNumberSequence.Get().Range(0, cellCountHeight - revealCellCountHeight + 1);

			CRPair offset = new CRPair(randomX, randomY);

			s_Log.Assert(info != null && info.m_Prefab != null, "Setup", "Invalid Reveal info for type: {0}", curData.m_Type.ToString());

			GameObject prefab = Prefabber.Build(info.m_Prefab, Puzzle.get.transform, true);
			BoardReveal prefabRevel = prefab.GetComponent<BoardReveal>();
			// The top-left cell is the region's minimum corner plus the random offset, and the
			// dimensions passed are already rotated.
			prefabRevel.Setup(curMinimumCoordinate + offset, revealCellCountWidth, revealCellCountHeight, rotate, info.m_KillPiecesWhenPlaced);
			m_pRevealsOnBoardSet.Add(prefabRevel);
		}
	}

	private void OnBoardRevealRevealEvent(BoardReveal.RevealEvent e)
	{
		if (e.RevealedItem == null)
		{
			return;
		}

		// Moving the reveal from the set to the queue ends its hidden-reveal queries.
		m_PendingCollectQueue.Enqueue(e.RevealedItem);
		m_pRevealsOnBoardSet.Remove(e.RevealedItem);
		TryStartCollectAll();
	}

	private void OnBoardRevealCollectFinishedEvent(BoardReveal.CollectFinishedEvent e)
	{
		BoardReveal.FinishCollect();
	}

	private void OnReadyForBoardRevealStateChange(ReadyForBoardRevealStateChange e)
	{
		if (e.m_bIsReady)
		{
			BoardReveal.StartCollect();
		}
	}

	private void OnFinalCakeEatEvent(BoardReveal.FinalCakeEatEvent e)
	{
		BoardReveal.FinishFinalCake();
	}

	private void TryStartCollectAll()
	{
		while (m_PendingCollectQueue.Count > 0)
		{
			BoardReveal reveal = m_PendingCollectQueue.Dequeue();
			// The coroutine runs on the reveal's own component, so it stops when that object is
			// destroyed.
			reveal.StartCoroutine(reveal.Collect(m_pCharacter));
		}
	}

	public bool IsCoordinateHoldingReveal(CRPair oCoord)
	{
		if (m_pRevealsOnBoardSet != null)
		{
			foreach (BoardReveal boardReveal in m_pRevealsOnBoardSet)
			{
				if (boardReveal.GetInfo(oCoord) != null)
				{
					return true;
				}
			}
		}
		return false;
	}
	public class ReadyForBoardRevealStateChange : ZGameEvent
	{
		public ReadyForBoardRevealStateChange(bool bIsReady)
		{
			m_bIsReady = bIsReady;
		}

		public bool m_bIsReady { get; private set; }
	}

	/// <summary>
	/// Returns the first valid type found; HashSet order is unspecified, so with mixed types which
	/// one comes back is not defined.
	/// </summary>
	public BoardReveal.RevealObjectType GetHiddenType()
	{
		if (m_pRevealsOnBoardSet != null && m_pRevealsOnBoardSet.Count > 0)
		{
			foreach (BoardReveal revealComponent in m_pRevealsOnBoardSet)
			{
				if (revealComponent.m_RevealObjectType != BoardReveal.RevealObjectType.Invalid)
				{
					return revealComponent.m_RevealObjectType;
				}
			}
		}
		return BoardReveal.RevealObjectType.Invalid;
	}
}
