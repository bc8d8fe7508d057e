using System.Collections.Generic;
using System.Linq;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class TimedLevelTests
	{
		[Fact]
		public void ATimedLevelsTimerCountsDownAndRunningOutEndsTheRound()
		{
			using PuzzleBoard board = PuzzleBoard.Start(startupLevel: 9);
			Assert.Equal(int.MaxValue, board.Puzzle.movesEvent.movesLeft);
			int nLeft = board.Puzzle.timerEvent.timeLeft;
			Assert.InRange(nLeft, 8, 10);
			List<int> heard = new List<int>();
			ZEventSystem.EventDelegate<PuzzleTimerEvent> listener = e => heard.Add(e.timeLeft);
			ZEventSystem.AddListener(listener);
			try
			{
				PuzzleBoard.RunUntil(() => board.Raised<PuzzleOutOfMovesEvent>().Count > 0);
			}
			finally
			{
				ZEventSystem.RemoveListener(listener);
			}

			// A second a tick, down to none; then the round is out of time as it would be out of moves.
			Assert.Equal(Enumerable.Range(0, nLeft).Reverse().ToArray(), heard.Take(nLeft).ToArray());
			Assert.Equal(0, board.Puzzle.timerEvent.timeLeft);
			Assert.True(board.Puzzle.roundOver);
			Assert.Single(board.Raised<PuzzleOutOfMovesEvent>());
			Assert.Empty(board.BoardErrors());
		}
	}
}
