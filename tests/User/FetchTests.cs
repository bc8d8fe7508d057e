using System.Globalization;
using Host;
using UnityEngine;
using Xunit;

namespace Pets.Tests.User
{
	public class FetchTests
	{
		// The fetch bonus on the map: Max brings his ball (the debug menu's "Start Fetch", as the daily bonus does), which
		// can be tapped once its animation in has ended; a tap on it starts the game of fetch, the map fades and the HUD's
		// meters give way; when Max's fetch ends (his animator's event) he leaves the prize, and a tap on it gives the daily
		// reward and brings the HUD back.
		[Fact]
		public void TappingMaxsBallStartsFetchAndTappingTheCaughtPrizeGivesTheDailyReward()
		{
			SagaMap map = UserGame.StartOnTheMap();
			zCurrentUser.instance.setBool("HasSeenFetchFTUE", true);	// a player who has played fetch before
			HideForFetch meters = Object.FindObjectOfType<HideForFetch>();
			UserGame.DebugMenuItem("Start Fetch");
			UserGame.RunUntil(() => RewardBall.instance != null);
			RewardBall ball = RewardBall.instance;
			Assert.True(Program.Play(Tap(ball.transform.position)));	// still animating in: not yet clickable
			Assert.True(ball.gameObject.activeSelf);
			Assert.False(ball.m_ClickableGlow.activeSelf);
			UserGame.RunUntil(() => ball.m_ClickableGlow.activeSelf);	// its model's clip ends (OnAnimateInFinished)

			Assert.True(Program.Play(Tap(ball.transform.position)));
			Assert.False(ball.gameObject.activeSelf);
			Assert.True(meters.IsHidden);
			Assert.False(map.GetNodesClickable());
			Assert.True(Relationship.Instance.IsPlayingFetch);

			ZEventSystem.Raise(new MecanimTracker.MecanimStateEvent(MecanimTracker.StateEvents.FetchFinished, Relationship.Instance.m_Animator));
			PickupBall prize = Object.FindObjectOfType<PickupBall>();
			Assert.True(Program.Play(Tap(prize.transform.position)));
			UserGame.RunSeconds(0.5f);

			Assert.True(prize == null);
			zCrazyKitchenCredits.Credit credit = Assert.Single(zCrazyKitchenCredits.instance.credits, c => c.source == "DailyReward");
			Assert.Equal("MapRewardCoin10", credit.itemId);
			Assert.False(meters.IsHidden);
			Assert.True(map.GetNodesClickable());
			Assert.False(Relationship.Instance.IsPlayingFetch);
		}

		private static string Tap(Vector3 world)
		{
			Vector3 screen = Camera.main.WorldToScreenPoint(world);
			return string.Format(CultureInfo.InvariantCulture, "tap {0:0} {1:0}", screen.x, screen.y);
		}
	}
}
