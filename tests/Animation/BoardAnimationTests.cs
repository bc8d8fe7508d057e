using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Pets.Tests.Puzzle;
using Xunit;

namespace Pets.Tests.Animation
{
	// The board's animated jobs in a round reached from the start in the host.
	public class BoardAnimationTests
	{
		// After the puzzle's hint time without a move, `board` marks the two pieces whose swap the hint shows (they play the
		// puzzle's hint clip), and swapping them is a move.
		[Fact]
		public void AHintAfterIdleShowsOnTwoPiecesThatMakeAMove()
		{
			using (PuzzleBoard board = PuzzleBoard.Start())
			{
				Assert.Empty(Board().Where(l => l.EndsWith(" hint")));
				Assert.True(Program.Play("wait 200"));	// more than the hint time (5 s)

				string[] hinted = Board().Where(l => l.EndsWith(" hint")).ToArray();
				Assert.Equal(2, hinted.Length);
				int[][] at = hinted.Select(l => l.Split(' ')).Select(w => new[] { int.Parse(w[2].Split(',')[0]), int.Parse(w[2].Split(',')[1]), int.Parse(w[5]), int.Parse(w[6]) }).ToArray();
				Assert.Equal(1, Math.Abs(at[0][0] - at[1][0]) + Math.Abs(at[0][1] - at[1][1]));	// neighbours
				int moves = board.Puzzle.movesEvent.movesLeft;
				Assert.True(Program.Play(string.Format("drag {0} {1} {2} {3}", at[0][2], at[0][3], at[1][2], at[1][3])));
				Assert.True(Program.Play("wait 200"));
				Assert.Equal(moves - 1, board.Puzzle.movesEvent.movesLeft);
				Assert.Empty(Board().Where(l => l.EndsWith(" hint")));
			}
		}

		// Level 10 is the parakeet's (`-startuplevel 10`): swapping b3 with c3 makes a square of the first color with a tail, which
		// leaves a parakeet on the board (`board` shows it) and sends another flying: its animator's states run its flight, its hit
		// on a target and its leaving, the move ends, and the round goes on with the next move.
		[Fact]
		public void LevelTensSquareLeavesAParakeetAndSendsOneFlyingToItsTargetAndTheRoundGoesOn()
		{
			using (PuzzleBoard board = PuzzleBoard.Start(startupLevel: 10))
			{
				List<MecanimTracker.StateEvents> flight = new List<MecanimTracker.StateEvents>();
				ZEventSystem.EventDelegate<MecanimTracker.MecanimStateEvent> onState = e => flight.Add(e.m_StateEvent);
				ZEventSystem.AddListener(onState);
				try
				{
					board.Swipe(new CRPair("b3"), new CRPair("c3"));
					board.WaitForTheMove();
				}
				finally
				{
					ZEventSystem.RemoveListener(onState);
				}

				Assert.Equal(new[] { MecanimTracker.StateEvents.ParakeetFlyStart, MecanimTracker.StateEvents.ParakeetHitTarget, MecanimTracker.StateEvents.ParakeetDestroy }, flight.Where(e => e.ToString().StartsWith("Parakeet")).Take(3));	// the first bird (a cascade may send more)
				Assert.Contains(Board(), l => l.Contains(" P1_Square at "));
				Assert.Equal(19, board.Puzzle.movesEvent.movesLeft);
				board.PlayAMatch();
				PuzzleBoard.RunUntil(() => board.Puzzle.movesEvent.movesLeft == 18);
			}
		}

		// The host's `board` lines.
		private static string[] Board()
		{
			return TestEngine.PrintedLines("board").Where(l => l.StartsWith("[host] piece")).ToArray();
		}
	}
}
