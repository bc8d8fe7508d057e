namespace leash.game.puzzleflow
{
	/// <summary>
	/// The puzzle to open next when the player comes back to the map.
	/// </summary>
	public class QueuedPuzzle
	{
		public int nLevelIndex;
		public bool bViralGate;
		public int nQuestIndex;

		public QueuedPuzzle(int nLevel, bool bGate, int nQuest)
		{
			nLevelIndex = nLevel;
			bViralGate = bGate;
			nQuestIndex = nQuest;
		}
	}
}
