using System.Collections.Generic;
using System.Linq;
using leash.core.subsystems;
using leash.game.progress;
using Pets.Tests.Puzzle;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class RelationshipTests
	{
		[Fact]
		public void BackOnTheMapAfterALostRoundMaxGivesTheRubberBandPrizeCreditsItAndSavesTheUser()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			Relationship first = Relationship.Instance;
			Assert.NotNull(first);
			Assert.DoesNotContain(zCrazyKitchenCredits.instance.credits, c => c.source == "Relationship_Reward");
			// Max's prefab, as the map builds him: a prize for a losing streak of one to three rounds.
			Resources.Load<GameObject>("Map/Max").GetComponent<Relationship>().m_RubberBandSeparations = new[]
			{
				new Relationship.RubberBandLossRewardSeparation
				{
					m_MinMax = new[] { new Relationship.RubberBandLossRewardSeparation.RubberBandLossRewardSeparationMinMax { m_nMinimumLosses = 1, m_nMaximumLosses = 3 } },
				},
			};
			int nSaves = board.Raised<SaveCompletedEvent>().Count;

			// The player quits the round (a loss) and the game goes back to the map, where Max is built again.
			ZEventSystem.Raise(new UIMessageEvent("cancel", 0, null));
			PuzzleBoard.RunUntil(() => Relationship.Instance != null && Relationship.Instance != first && SagaMap.Get != null);
			StandIn.RunFrames(30);

			// The app config's rubber-band prize (20 coins) is credited once, the prize's level is remembered, the user saved.
			zCrazyKitchenCredits.Credit credit = Assert.Single(zCrazyKitchenCredits.instance.credits, c => c.source == "Relationship_Reward");
			Assert.Equal("MapRewardCoin20", credit.itemId);
			Assert.Equal(20, credit.quantity);
			Assert.Equal(new List<int> { 0 }, zCurrentUser.instance.getListInt("RubberBandPrize_LastWin"));
			Assert.True(zCurrentUser.instance.getBool("HasSeenRubberBandFTUE"));
			Assert.True(board.Raised<SaveCompletedEvent>().Count > nSaves);
		}

		// The player strokes Max up and down over where he sits (his animator starts the scratch), then lets go.
		private static void Pet(Relationship max)
		{
			Vector3 top = Camera.main.WorldToScreenPoint(max.VisibleCenter.position + Vector3.up * 0.4f);
			Vector3 bottom = Camera.main.WorldToScreenPoint(max.VisibleCenter.position - Vector3.up * 0.4f);
			Input.StandInTouch(0, TouchPhase.Began, top);
			StandIn.RunFrames(2);
			foreach (Vector3 v in new[] { bottom, top, bottom, top })
			{
				Input.StandInTouch(0, TouchPhase.Moved, v);
				StandIn.RunFrames(2);
			}
			ZEventSystem.Raise(new MecanimTracker.MecanimStateEvent(MecanimTracker.StateEvents.ScratchStarted, max.m_Animator));
			Input.StandInTouch(0, TouchPhase.Ended, top);
			StandIn.RunFrames(2);
			Input.StandInReset();
			StandIn.RunFrames(30);
		}

		[Fact]
		public void PettingMaxOnTheMapScratchesHimAndOnlyTheFirstScratchGivesItsReward()
		{
			UserGame.StartOnTheMap();
			IPlayerLives lives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
			lives.LostLife();
			lives.LostLife();
			int nLives = lives.lives;

			Pet(Relationship.Instance);
			Assert.True(zCurrentUser.instance.GetPlayerStateDTO().HasReceivedScratchReward);
			Assert.Equal(nLives + 1, lives.lives);
			Pet(Relationship.Instance);

			Assert.Equal(nLives + 1, lives.lives);
		}
	}
}
