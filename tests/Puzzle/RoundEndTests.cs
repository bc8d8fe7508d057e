using System.Linq;
using Host;
using leash.core.subsystems;
using leash.game;
using leash.game.state;
using leash.game.ui;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Puzzle
{
	// The round's end on the game's own screens, as UIGlobal shows them: the out-of-moves offer (UIOutOfMoves) and the
	// lost round's screen (UIPostGameFail), pressed by their buttons.
	public class RoundEndTests
	{
		private const string kPlayOn = "UIGlobal/DialogParent/OutOfMoves(Clone)/PlayOn";
		private const string kQuit = "UIGlobal/DialogParent/OutOfMoves(Clone)/Quit";
		private const string kFreeMoves = "UIGlobal/DialogParent/OutOfMoves(Clone)/FreeMoves";
		private const string kRetry = "UIGlobal/DialogParent/PostGameFail(Clone)/Retry";

		// The last move spent short of the goal: the out-of-moves offer shows (the player has seen its FTUE, which a near
		// miss shows instead the first time).
		private static void RunOutOfMoves(PuzzleBoard board)
		{
			zCurrentUser.instance.setBool("HasSeenBuyMovesFTUE", true, UserDataStore.LocalAndServer);
			board.Puzzle.movesEvent.AddMoves(1 - board.Puzzle.movesEvent.movesLeft, true);
			board.PlayAMatch();
			PuzzleBoard.WaitForButton(kQuit);
		}

		[Fact]
		public void RetryOnTheLostRoundsScreenStartsTheSameLevelAgain()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			typeof(FeedbackUI).GetProperty("lastShown").SetValue(null, FeedbackUI.EFeedbackTypes.None);	// not what an earlier test's won round left
			RunOutOfMoves(board);
			Assert.True(Program.Play("press " + kQuit));
			PuzzleBoard.WaitForButton(kRetry);
			global::Puzzle lost = board.Puzzle;
			Assert.NotEqual(FeedbackUI.EFeedbackTypes.LevelSuccess, FeedbackUI.lastShown);	// the lost round shows no level success

			Assert.True(Program.Play("press " + kRetry));
			PuzzleBoard.RunUntil(() => board.Raised<PuzzleRoundStartEvent>().Count == 2);
			board.Puzzle = global::Puzzle.get;

			Assert.True(lost == null);
			Assert.Equal(eStates.puzzle, board.Raised<GameRequestStateEvent>().Last().requestState);
			Assert.Same(board.Level, SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime);
			Assert.Equal(20, board.Puzzle.movesEvent.movesLeft);
			Assert.Single(board.Raised<PuzzleRoundOverEvent>());
			Assert.Empty(board.BoardErrors());
		}

		[Fact]
		public void PlayingOnWithCoinsBuysMoreMovesAndTheRoundGoesOn()
		{
			using PuzzleBoard board = PuzzleBoard.Start("puzzle-objects-collect");	// a goal that one match can't reach
			TestEngine.Server.SetWalletBalance(Authentication.Session.UserID, 100);
			RunOutOfMoves(board);
			CoinPurchaseProduct moreMoves = CoinPurchaseProducts.instance.getProduct(board.Puzzle.GetCurrentImpulsePurchaseId());

			Assert.True(Program.Play("press " + kPlayOn));
			PuzzleBoard.RunUntil(() => !board.Puzzle.roundOver);
			StandIn.RunFrames(60);

			Assert.Equal(moreMoves.Quantity, board.Puzzle.movesEvent.movesLeft);
			Assert.Equal(100 - moreMoves.Cost, TestEngine.Server.WalletBalance(Authentication.Session.UserID));
			Assert.False(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.OutOfMoves));
			Assert.Empty(board.Raised<PuzzleRoundOverEvent>());
			board.PlayAMatch();
			Assert.Equal(moreMoves.Quantity - 1, board.Puzzle.movesEvent.movesLeft);
			Assert.Empty(board.BoardErrors());
		}

		// Rules and error paths.

		// A near miss (level 1's score goal within reach) the first time: the offer's FTUE gives the moves for free instead
		// of selling them, and is not shown again.
		[Fact]
		public void ANearMissFirstSeenOffersFreeMovesInsteadOfSellingThem()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			TestEngine.Server.SetWalletBalance(Authentication.Session.UserID, 100);
			board.Puzzle.movesEvent.AddMoves(1 - board.Puzzle.movesEvent.movesLeft, true);
			board.PlayAMatch();
			PuzzleBoard.WaitForButton(kFreeMoves);
			Assert.DoesNotContain(Program.ActiveButtons(), b => Program.PathOf(b.transform) == kPlayOn || Program.PathOf(b.transform) == kQuit);

			Assert.True(Program.Play("press " + kFreeMoves));
			PuzzleBoard.RunUntil(() => !board.Puzzle.roundOver);
			StandIn.RunFrames(60);

			Assert.Equal(5, board.Puzzle.movesEvent.movesLeft);	// the offer's free moves (UIOutOfMoves.m_FTUEMovesToAdd)
			Assert.Equal(100, TestEngine.Server.WalletBalance(Authentication.Session.UserID));
			Assert.True(zCurrentUser.instance.getBool("HasSeenBuyMovesFTUE", false, UserDataStore.LocalAndServer));
			Assert.False(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.OutOfMoves));
			Assert.Empty(board.BoardErrors());
		}
	}
}
