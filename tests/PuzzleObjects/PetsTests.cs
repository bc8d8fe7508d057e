using System.Collections.Generic;
using Assets.Pets.Scripts;
using leash.game.cascadefeedback;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class PetsTests
	{
		// Max on the round's scene, as his environment prefab carries him: the animator, the puzzle character and his add-on.
		private static Animator StartMax(CascadeFeedbackController.FeedbackType eMinBreakout)
		{
			UserGame.Reset();
			Assert.True(UserGame.Start(typeof(IAudioManager)));
			new GameObject("pfr_puzzle").AddComponent<ObjectiveManager>();
			GameObject go = new GameObject("Max");
			go.SetActive(false);
			Animator animator = go.AddComponent<Animator>();
			Puzzle_Character character = go.AddComponent<Puzzle_Character>();
			character.m_ObjectiveProgressInfo = new Puzzle_Character.ObjectiveProgressInfo();
			character.m_SpecialCollectionPercentages = new float[0];
			go.AddComponent<Puzzle_Character_Max>().m_MinCascadeLevelBreakout = eMinBreakout;
			go.SetActive(true);
			StandIn.RunFrames(2);
			return animator;
		}

		private static void NiceMove(CascadeFeedbackController.FeedbackType eType)
		{
			CascadeFeedback feedback = new CascadeFeedback { FeedbackType = eType, feedbackMessageTextList = new List<string> { "#NiceMove" } };
			ZEventSystem.Raise(new InGameFeedbackEvent(feedback, InGameFeedbackEvent.FeedbackType.NiceMove));
		}

		[Fact]
		public void MaxCheersANiceMoveAtOrAboveHisBreakoutLevel()
		{
			Animator max = StartMax(CascadeFeedbackController.FeedbackType.Med);

			NiceMove(CascadeFeedbackController.FeedbackType.High);

			Assert.True(max.StandInIsTriggerSet(Puzzle_Character.StateTypes.Tiles_Cleared.ToString()));
		}

		[Fact]
		public void MaxLetsASmallerNiceMovePass()
		{
			Animator max = StartMax(CascadeFeedbackController.FeedbackType.Med);

			NiceMove(CascadeFeedbackController.FeedbackType.Low);

			Assert.False(max.StandInIsTriggerSet(Puzzle_Character.StateTypes.Tiles_Cleared.ToString()));
		}
	}
}
