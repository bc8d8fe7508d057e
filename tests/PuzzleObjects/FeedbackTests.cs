using System.Collections.Generic;
using System.Linq;
using leash.game.cascadefeedback;
using leash.game.winflowcontrol;
using Pets.Tests.Puzzle;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class FeedbackTests
	{
		// Level 3 (its goal of 2000 points, out of one move's reach: a nice move is not shown once the goal is reached).
		internal const string kLevel = "level-003";

		// Lays the level's board out (rows of piece numbers, top row first) so that swapping the 3 and the 2 of the fourth
		// row's last two columns makes 2-2-2 in that row; the columns above then fall and bring one match after another
		// (five matches of three, fifteen tiles, before the new pieces), then plays that swap.
		internal static void PlayACascade(PuzzleBoard board)
		{
			board.Lay("33443", "41134", "13243", "32232", "23131");
			Assert.False(board.HasMatch());
			board.Swipe(new CRPair(3, 3), new CRPair(4, 3));
		}

		[Fact]
		public void AMoveWithACascadeRaisesTheNiceMoveFeedback()
		{
			using PuzzleBoard board = PuzzleBoard.Start(kLevel);
			List<InGameFeedbackEvent> heard = new List<InGameFeedbackEvent>();
			ZEventSystem.AddListener<InGameFeedbackEvent>(e => heard.Add(e));

			PlayACascade(board);

			Assert.Single(board.Raised<PuzzleMoveCompleteEvent>());
			InGameFeedbackEvent niceMove = Assert.Single(heard);
			Assert.Equal(InGameFeedbackEvent.FeedbackType.NiceMove, niceMove.FeedbackDisplayType);
			Assert.NotEqual(CascadeFeedbackController.FeedbackType.None, niceMove.PuzzleFeedbackType);
			Assert.StartsWith("#NiceMove_", niceMove.NiceMoveMessageText);
			Assert.False(ObjectiveManager.get.IsComplete);
			Assert.Empty(board.BoardErrors());
		}

		// The win popup shows while the win flow holds the round's end: the round is over (the post-round popup) only once
		// the popup has played out.
		[Fact]
		public void TheWinFlowHoldsTheRoundsEndUntilTheWinPopupEnds()
		{
			using PuzzleBoard board = PuzzleBoard.Start("puzzle-board-score");
			WinFlowController winFlow = board.Puzzle.GetComponent<WinFlowController>();
			bool showingAtWin = false;
			int roundsOverAtWin = -1;
			ZEventSystem.AddListener<InGameFeedbackEvent>(e =>
			{
				if (e.FeedbackDisplayType == InGameFeedbackEvent.FeedbackType.LevelWin)
				{
					showingAtWin = winFlow.IsShowingPopup;
					roundsOverAtWin = board.Raised<PuzzleRoundOverEvent>().Count;
				}
			});

			for (int i = 0; i < 10 && !board.Puzzle.roundOver; i++)
			{
				board.PlayAMatch();
			}
			string next = "UIGlobal/DialogParent/PostRoundPopup(Clone)/Next";
			PuzzleBoard.RunUntil(() => Host.Program.ActiveButtons().Any(b => Host.Program.PathOf(b.transform) == next));

			Assert.True(showingAtWin);
			Assert.Equal(0, roundsOverAtWin);
			Assert.False(winFlow.IsShowingPopup);
			Assert.Single(board.Raised<PuzzleRoundOverEvent>());
		}
	}
}
