using System.Reflection;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class PetsTests
	{
		// The level's pet, as its scene (the level's puzzle scene) brings him onto the round.
		private static Puzzle_Character Pet(PuzzleBoard board)
		{
			return board.Puzzle.m_pPuzzleSceneInstance.GetComponentInChildren<Puzzle_Character>();
		}

		private static bool IsInputHeld(PuzzleBoard board)
		{
			object hold = typeof(global::Puzzle).GetField("m_HoldInput", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(board.Puzzle);
			return ((HoldSystem)hold).isHeld;
		}

		[Fact]
		public void MaxCheersANiceMoveOfTheRound()
		{
			using PuzzleBoard board = PuzzleBoard.Start(FeedbackTests.kLevel);
			Puzzle_Character max = Pet(board);
			Assert.Equal(Puzzle_Character.Character.Max, board.Puzzle.GetCharacter());
			Assert.False(max.GetAnimator().StandInIsTriggerSet(Puzzle_Character.StateTypes.Tiles_Cleared.ToString()));

			FeedbackTests.PlayACascade(board);

			Assert.True(max.GetAnimator().StandInIsTriggerSet(Puzzle_Character.StateTypes.Tiles_Cleared.ToString()));
		}

		[Fact]
		public void MaxHoldsTheBoardWhenTheRoundRunsOutOfMoves()
		{
			using PuzzleBoard board = PuzzleBoard.Start(FeedbackTests.kLevel);
			board.Puzzle.movesEvent.AddMoves(1 - board.Puzzle.movesEvent.movesLeft, true);
			Assert.False(IsInputHeld(board));

			board.PlayAMatch();
			PuzzleBoard.RunUntil(() => board.Raised<PuzzleOutOfMovesEvent>().Count > 0);
			StandIn.RunFrames(2);

			Assert.True(IsInputHeld(board));
		}
	}
}
