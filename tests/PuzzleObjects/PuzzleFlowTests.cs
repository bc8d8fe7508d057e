using leash.game.puzzleflow;
using Pets.Tests.User;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class PuzzleFlowTests
	{
		[Fact]
		public void PuzzleFlowManagerHandsTheQueuedPuzzleOnOnce()
		{
			UserGame.Reset();
			Assert.True(UserGame.Start(typeof(IPuzzleFlowManager)));
			IPuzzleFlowManager flow = UserGame.Get<IPuzzleFlowManager>();
			Assert.Null(flow.PopQueuedPuzzle());

			flow.SetQueuedPuzzle(4, true, 1);
			flow.SetQueuedPuzzle(5, false, -1);

			QueuedPuzzle next = flow.PopQueuedPuzzle();
			Assert.Equal(5, next.nLevelIndex);
			Assert.False(next.bViralGate);
			Assert.Null(flow.PopQueuedPuzzle());
		}
	}
}
