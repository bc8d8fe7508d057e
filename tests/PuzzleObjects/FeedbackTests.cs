using System.Collections.Generic;
using Assets.Pets.Scripts;
using leash.game.cascadefeedback;
using leash.game.winflowcontrol;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class FeedbackTests
	{
		// The round's object as the puzzle prefab carries it: objectives, the cascade feedback (with its messages) and the win flow.
		private static GameObject StartRoundObject(out CascadeFeedbackController feedback, out WinFlowController winFlow)
		{
			UserGame.Reset();
			Assert.True(UserGame.Start(typeof(IAudioManager)));
			GameObject go = new GameObject("pfr_puzzle");
			go.AddComponent<ObjectiveManager>();
			feedback = go.AddComponent<CascadeFeedbackController>();
			feedback.m_LowCascadeFeedback.feedbackMessageTextList = new List<string> { "#NiceMove_Low" };
			feedback.m_MedCascadeFeedback.feedbackMessageTextList = new List<string> { "#NiceMove_Med" };
			feedback.m_HighCascadeFeedback.feedbackMessageTextList = new List<string> { "#NiceMove_High" };
			feedback.m_BonusFeedback.feedbackMessageTextList = new List<string> { "#BonusMoves" };
			winFlow = go.AddComponent<WinFlowController>();
			return go;
		}

		private static List<InGameFeedbackEvent> Heard(System.Action act)
		{
			List<InGameFeedbackEvent> heard = new List<InGameFeedbackEvent>();
			ZEventSystem.EventDelegate<InGameFeedbackEvent> listener = e => heard.Add(e);
			ZEventSystem.AddListener(listener);
			try
			{
				act();
			}
			finally
			{
				ZEventSystem.RemoveListener(listener);
			}
			return heard;
		}

		private static void DestroyPieces(int count, PuzzlePieceDestroyed.types type)
		{
			for (int i = 0; i < count; i++)
			{
				ZEventSystem.Raise(new PuzzlePieceDestroyed(null, type));
			}
		}

		[Fact]
		public void AMoveThatClearsManyTilesRaisesTheNiceMoveFeedback()
		{
			CascadeFeedbackController feedback;
			WinFlowController winFlow;
			StartRoundObject(out feedback, out winFlow);

			List<InGameFeedbackEvent> heard = Heard(() =>
			{
				DestroyPieces(18, PuzzlePieceDestroyed.types.normal);
				ZEventSystem.Raise(new PuzzleMoveCompleteEvent(3, true));
			});

			InGameFeedbackEvent niceMove = Assert.Single(heard);
			Assert.Equal(InGameFeedbackEvent.FeedbackType.NiceMove, niceMove.FeedbackDisplayType);
			Assert.Equal(CascadeFeedbackController.FeedbackType.Med, niceMove.PuzzleFeedbackType);
			Assert.Equal("#NiceMove_Med", niceMove.NiceMoveMessageText);
			// The feedback text showing starts the win flow's popup view.
			Assert.True(winFlow.IsShowingPopup);
		}

		[Fact]
		public void OnlyTilesClearedByTheMoveCountAndTheCountStartsAgainEachMove()
		{
			CascadeFeedbackController feedback;
			WinFlowController winFlow;
			StartRoundObject(out feedback, out winFlow);

			List<InGameFeedbackEvent> heard = Heard(() =>
			{
				DestroyPieces(11, PuzzlePieceDestroyed.types.normal);
				DestroyPieces(10, PuzzlePieceDestroyed.types.replaced);
				ZEventSystem.Raise(new PuzzleMoveCompleteEvent(1, false));
				DestroyPieces(1, PuzzlePieceDestroyed.types.normal);
				ZEventSystem.Raise(new PuzzleMoveCompleteEvent(1, false));
			});

			Assert.Empty(heard);
			Assert.False(winFlow.IsShowingPopup);
		}

		[Fact]
		public void WinFlowControllerHoldsTheWinPopupUntilItEnds()
		{
			CascadeFeedbackController feedback;
			WinFlowController winFlow;
			GameObject go = StartRoundObject(out feedback, out winFlow);

			List<InGameFeedbackEvent> heard = Heard(() => ZEventSystem.Raise(new WinFlowControlEvent(WinFlowControlStage.ShowWinPopup)));
			Assert.Equal(InGameFeedbackEvent.FeedbackType.LevelWin, Assert.Single(heard).FeedbackDisplayType);
			Assert.True(winFlow.IsShowingPopup);

			bool waited = false;
			go.AddComponent<Waiter>().Run(winFlow.crWaitForPopUpToEnd(), () => waited = true);
			StandIn.RunFrames(3);
			Assert.False(waited);

			ZEventSystem.Raise(new WinFlowControlEndEvent());
			StandIn.RunFrames(2);
			Assert.True(waited);
		}

		// Runs a coroutine of the game and notes its end.
		private class Waiter : MonoBehaviour
		{
			public void Run(System.Collections.IEnumerator routine, System.Action done)
			{
				StartCoroutine(Wrap(routine, done));
			}

			private System.Collections.IEnumerator Wrap(System.Collections.IEnumerator routine, System.Action done)
			{
				yield return StartCoroutine(routine);
				done();
			}
		}
	}
}
