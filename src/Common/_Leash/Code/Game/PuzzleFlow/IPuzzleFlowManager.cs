/*
 * Sets a queued puzzle from a level index, a viral gate flag and a quest index, and
 * PopQueuedPuzzle returns it.
 */
using leash.core.subsystems;

namespace leash.game.puzzleflow
{
	public interface IPuzzleFlowManager : ISubsystem
	{
		void SetQueuedPuzzle(int nLevelIndex, bool bViralGate, int nQuestIndex);

		QueuedPuzzle PopQueuedPuzzle();
	}
}
