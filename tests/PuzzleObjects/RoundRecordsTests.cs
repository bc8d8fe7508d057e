using leash.game.logging;
using Pets.Tests.Puzzle;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class RoundRecordsTests
	{
		[Fact]
		public void TheSnapshotCountsTheMovesAndScoreOfTheRoundSoFar()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			PuzzleStateSnapshot start = PuzzleStateSnapshot.CreateSnapshotFromCurrentPuzzleState();
			Assert.Equal(20, start.MoveLimit);
			Assert.Equal(0, start.CurrentMovesTaken);

			board.PlayAMatch();

			PuzzleStateSnapshot after = PuzzleStateSnapshot.CreateSnapshotFromCurrentPuzzleState();
			Assert.Equal(1, after.CurrentMovesTaken);
			Assert.Equal(board.Puzzle.progressEvent.score, after.CurrentScore);
			Assert.True(after.CurrentScore > 0);
		}
	}
}
