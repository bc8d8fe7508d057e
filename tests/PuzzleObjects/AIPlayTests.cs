using System.Linq;
using leash.core.config;
using leash.game.ai;
using MatchThree;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class AIPlayTests
	{
		[Fact]
		public void TheSimulationPlaysTheRoundWithTheDefaultAIWeights()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			TestSetup.SimSetup.m_SimulationType = TestSetup.SimulationType.OneShot;
			try
			{
				board.Puzzle.CheckSimStart(true);
				StandIn.RunFrames(600);
			}
			finally
			{
				TestSetup.SimSetup.m_SimulationType = TestSetup.SimulationType.None;
				board.Puzzle.CheckSimStart(false);
			}

			Assert.True(board.Raised<PuzzleMoveCompleteEvent>().Count >= 2);
			Assert.True(board.Puzzle.movesEvent.movesLeft <= 18);
			Assert.True(board.Puzzle.progressEvent.score > 0);
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void EachAIFindsTwoNeighbouringPiecesWhoseSwapMakesAMatch()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			CBoardAnalyzer analyzer = board.Puzzle.MatchThree_GetBoardAnalyzer();
			CBoardAnalyzer.CSimpleBoard simpleBoard = board.Puzzle.MatchThree_GetSimpleBoard();

			foreach (AIBase ai in new AIBase[] { new AIRandom(), new AIPuzzleSolver(ConfigAsset<AIWeightBank>.Instance.GetDefaultAIWeights()) })
			{
				PuzzlePiece a;
				PuzzlePiece b;
				Assert.True(ai.FindMove(analyzer, simpleBoard, out a, out b));
				Assert.Equal(1, Mathf.Abs(a.coordinates.col - b.coordinates.col) + Mathf.Abs(a.coordinates.row - b.coordinates.row));
				Assert.Contains(analyzer.GetPotentialMatches(), m => (m.m_crFrom == a.coordinates && m.m_crTo == b.coordinates));
			}
		}
	}
}
