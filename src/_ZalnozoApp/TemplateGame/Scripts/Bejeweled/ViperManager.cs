using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's vipers: the board spots the level's ViperData names are held by the viper (BoardSpot.m_Viper,
/// a blocker); a hit on one raises ViperHitEvent. It is one of the puzzle's next-move operations; the viper
/// moving between moves (ViperState, ViperMoveOperation) is not written here, so that operation holds nothing.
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

	private readonly List<BoardSpot> m_ViperSpots = new List<BoardSpot>();

	public ViperData viperData { get; private set; }

	public void Initilize(ViperData data)
	{
		viperData = data;
		m_ViperSpots.Clear();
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
				m_ViperSpots.Add(bs);
			}
		}
	}

	public void AttachNextMoveOperation(PuzzleNextMoveOperation pNextMoveOperation)
	{
		pNextMoveOperation.m_pDelegatePerform += PerformNextMoveOperation;
	}

	private void PerformNextMoveOperation(PuzzleNextMoveOperation pNextMoveOperation)
	{
	}
}
