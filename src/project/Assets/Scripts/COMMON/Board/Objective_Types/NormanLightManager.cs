/*
 * Runs Norman Light rounds when any active objective is of that type. Start creates a light on
 * every on-board spot and sets the round to 1. After AttachNextMoveOperation, each next-move
 * operation turns HalfLit lights from earlier rounds back to Unlit and then advances the round. A
 * debug action clears all lights and removes the collected progress from the objective.
 */
using UnityEngine;

using leash.core.behaviour;
using leash.core.logging;
using leash.core.subsystems;

public class NormanLightManager : BaseBehaviour
{
	int m_LightRound;

	public NormanLightManager() : base( LogGroups.Game, "NormanLightManager" )
	{ }

	public int LightRound
	{
		get { return m_LightRound; }
	}

	ZEventBank m_EventBank = null;

	void Start()
	{
		if ( ObjectiveManager.get.IsAnyActiveObjectiveNormanLight )
		{
			// The round stays 0 when no Norman Light objective is active.
			m_LightRound = 1;

			for ( int i = 0; i < Puzzle.get.board.Count; i++ )
			{
				BoardSpot boardSpot = Puzzle.get.board[i];

				if (!boardSpot.offBoard)
				{
					boardSpot.CreateNormanLight();
				}
			}
		}
	}

	void OnEnable()
	{
		// Added on enable and removed by prefix on disable, so the menu entry exists only while
		// this manager is enabled.
		DebugMenu.AddAction("Puzzle/Norman Lights/Clear All", OnDebugClearAllLights);
	}

	void OnDisable()
	{
		DebugMenu.RemoveStartsWith("Puzzle/Norman Lights");
	}

	public void AttachNextMoveOperation(PuzzleNextMoveOperation pNextMoveOperation)
	{
		pNextMoveOperation.m_pDelegatePerform += PerformNextMoveOperation;
	}

	void PerformNextMoveOperation( PuzzleNextMoveOperation pNextMoveOperation )
	{
		if (ObjectiveManager.get.IsAnyActiveObjectiveNormanLight)
		{
			for (int i = 0; i < Puzzle.get.board.Count; i++)
			{
				BoardSpot boardSpot = Puzzle.get.board[i];
				NormanLight normanLight = boardSpot.m_NormanLight;

				// Example: a light half-lit with LitRound 3 survives the move at round 3; the
				// round then becomes 4 and the next move turns it off.
				if (normanLight != null && normanLight.LightState == NormanLight.NormanLightState.HalfLit && normanLight.LitRound < m_LightRound)
				{
					normanLight.SetLightState(NormanLight.NormanLightState.Unlit);
				}
			}

			m_LightRound++;
		}
	}

	void OnDebugClearAllLights(int dummy)
	{
		if (ObjectiveManager.get.IsAnyActiveObjectiveNormanLight)
		{
			for ( int i = 0; i < Puzzle.get.board.Count; i++ )
			{
				BoardSpot boardSpot = Puzzle.get.board[i];

				if ( boardSpot.m_NormanLight != null )
				{
					boardSpot.m_NormanLight.SetLightState(NormanLight.NormanLightState.Unlit);
				}
			}

			Objective objective = ObjectiveManager.get.GetActiveObjectiveByType(Objective.Types.NormanLight);
			// Passes minus the collected amount, e.g. Target 10 and Remaining 4 gives -6, undoing
			// the six collected.
			objective.TryCollect(Objective.Types.NormanLight, -(objective.Target - objective.Remaining));
		}
	}
}
