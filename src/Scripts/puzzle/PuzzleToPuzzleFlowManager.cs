/*
 * Acts as a dependency-free subsystem that stores one puzzle queued for the next flow step.
 * Initialization succeeds immediately.
 */
using System;
using System.Collections;
using leash.core.subsystems;
using leash.game.puzzleflow;

namespace leash.game.puzzleflow
{
	public class PuzzleToPuzzleFlowManager : ISubsystem, IPuzzleFlowManager
	{
		public PuzzleToPuzzleFlowManager()
		{
		}

		public IEnumerator Initialize(SubsystemContainer container)
		{
			yield return InitializeResult.Success;
		}

		public Type[] GetDependencies()
		{
			return new Type[0];
		}

		public void Shutdown()
		{
		}
		
		private QueuedPuzzle m_pQueuedPuzzle = null;
		public void SetQueuedPuzzle(int nLevelIndex, bool bViralGate, int nQuestIndex)
		{
			// Overwrites any puzzle already queued.
			m_pQueuedPuzzle = new QueuedPuzzle(nLevelIndex, bViralGate, nQuestIndex);
		}
		
		public QueuedPuzzle PopQueuedPuzzle()
		{
			// Returns the queued puzzle and clears it, so a second pop returns null.
			QueuedPuzzle foundQueuedPuzzle = m_pQueuedPuzzle;
			m_pQueuedPuzzle = null;
			return foundQueuedPuzzle;
		}
    }
}
