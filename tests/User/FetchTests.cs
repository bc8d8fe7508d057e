using System.Globalization;
using Host;
using Pets.Tests.Puzzle;
using Pets.Tests.Store;
using UnityEngine;
using Xunit;

namespace Pets.Tests.User
{
	public class FetchTests
	{
		// Max's daily fetch on the map from the host's start, for a player past level 2 (a tester's start at level 3): he brings
		// his ball with the fetch tutorial; a tap while it animates in does nothing, a tap once it can be clicked starts the
		// fetch (the map fades, the HUD's meters give way), his animator ends it and leaves the prize, and a tap on the prize
		// gives the daily reward (whose credit its Claim takes off the list) and brings the HUD and the nodes back. Back on the
		// map after a round the same day, no ball.
		[Fact]
		public void PastLevelTwoMaxBringsTheDailyBallWhoseFetchLeavesThePrizeThatGivesTheDailyRewardOnceADay()
		{
			SagaMap map = UserGame.StartOnTheMap(startupLevel: 3);
			HideForFetch meters = Object.FindObjectOfType<HideForFetch>();
			UserGame.RunUntil(() => RewardBall.instance != null);
			RewardBall ball = RewardBall.instance;
			Assert.Contains(Object.FindObjectsOfType<UISimpleDialog>(), d => d.m_BodyText.LocalizedString?.Key == "#FTUE_StartFetch");
			Assert.True(Program.Play(Tap(ball.transform.position)));	// still animating in: not yet clickable
			Assert.True(ball.gameObject.activeSelf);
			UserGame.RunUntil(() => ball.m_ClickableGlow.activeSelf);	// its model's clip ends (OnAnimateInFinished)

			Assert.True(Program.Play(Tap(ball.transform.position)));
			Assert.False(ball.gameObject.activeSelf);
			Assert.True(meters.IsHidden);
			Assert.False(map.GetNodesClickable());
			UserGame.RunUntil(() => Object.FindObjectOfType<PickupBall>() != null);	// Max's fetch clip ends (FetchFinished)
			PickupBall prize = Object.FindObjectOfType<PickupBall>();
			Assert.True(Program.Play(Tap(prize.transform.position)));
			UserGame.RunSeconds(0.5f);

			Assert.True(prize == null && RewardBall.instance == null);
			zCrazyKitchenCredits.Credit credit = Assert.Single(zCrazyKitchenCredits.instance.credits, c => c.source == "DailyReward");
			Assert.Equal("MapRewardCoin10", credit.itemId);
			Assert.False(meters.IsHidden);
			Assert.True(map.GetNodesClickable());
			StoreGame.Press(PuzzleBoard.kClaim);
			UserGame.RunUntil(() => !zCrazyKitchenCredits.instance.credits.Contains(credit));	// claimed, it leaves the list
			StoreGame.LoseALife(true);	// level 3's popup, which the bonus's end opens
			UserGame.RunSeconds(10f);
			Assert.Null(RewardBall.instance);
		}

		private static string Tap(Vector3 world)
		{
			Vector3 screen = Camera.main.WorldToScreenPoint(world);
			return string.Format(CultureInfo.InvariantCulture, "tap {0:0} {1:0}", screen.x, screen.y);
		}
	}
}
