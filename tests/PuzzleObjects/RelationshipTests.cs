using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using leash.core.subsystems;
using leash.game.progress;
using Pets.Tests.Puzzle;
using Pets.Tests.Store;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class RelationshipTests
	{
		// Max's rubber-band prize, on the host's lines: none on a new player's first map visit (no loss); a quit round (a loss)
		// and back on the map, the app config's prize (20 coins) is credited once, its level remembered and the user saved;
		// its Claim takes it off the list; a second loss in the same streak gives none; and the same phone started again
		// neither offers nor pays it again.
		[Fact]
		public void BackOnTheMapAfterALostRoundMaxGivesTheRubberBandPrizeOnceCreditsItAndSavesTheUser()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			Relationship first = Relationship.Instance;
			Assert.NotNull(first);
			Assert.DoesNotContain(zCrazyKitchenCredits.instance.credits, c => c.source == "Relationship_Reward");
			int nSaves = board.Raised<SaveCompletedEvent>().Count;

			StoreGame.QuitTheRound();
			PuzzleBoard.RunUntil(() => Relationship.Instance != null && Relationship.Instance != first && SagaMap.Get != null && board.Raised<SaveCompletedEvent>().Count > nSaves);

			zCrazyKitchenCredits.Credit credit = Assert.Single(zCrazyKitchenCredits.instance.credits, c => c.source == "Relationship_Reward");
			Assert.Equal("MapRewardCoin20", credit.itemId);
			Assert.Equal(20, credit.quantity);
			Assert.Equal(new List<int> { 0 }, zCurrentUser.instance.getListInt("RubberBandPrize_LastWin"));
			Assert.True(zCurrentUser.instance.getBool("HasSeenRubberBandFTUE"));

			StoreGame.WaitForButton("UIGlobal/DialogParent/CreditConfirm(Clone)/Claim");
			Assert.Equal("Max brought you a gift to help you out!", StoreGame.Text("UIGlobal/DialogParent/CreditConfirm(Clone)/Description"));
			long coins = StartScene.Server.WalletBalance(Authentication.Session.UserID);
			StoreGame.ClaimMaxsPrize();
			PuzzleBoard.RunUntil(() => !zCrazyKitchenCredits.instance.credits.Contains(credit));	// the claimed credit leaves the list
			string saves = "/rest/user/" + Authentication.Session.UserID + "/gamestate";
			int posted = StartScene.Server.RequestsTo(saves).Count(r => r.Method == "POST");
			StoreGame.LoseALife();
			Assert.Equal(2, SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().RoundHistory.GetLosingStreak());
			Assert.DoesNotContain(zCrazyKitchenCredits.instance.credits, c => c.source == "Relationship_Reward");

			// The same phone started again, once the server has a save since the claim: the prize is neither offered nor paid again.
			PuzzleBoard.RunUntil(() => StartScene.Server.RequestsTo(saves).Count(r => r.Method == "POST") > posted);
			TestEngine.Server.Restart();
			TestEngine.Fresh(keepDevice: true);
			StartScene.Prepare(StandIn.DataPath);
			UnityEngine.SceneManagement.SceneManager.LoadScene(StartScene.kSceneName);
			StandIn.RunFrames(1);
			TestSetup.get.m_StartupStageIndex = leash.game.state.eStates.map;
			StoreGame.WaitForButton(StoreGame.kCoinMeter);
			PuzzleBoard.RunUntil(() => zCrazyKitchenCredits.instance.credits != null && !leash.game.ui.UIPopupManager.Instance.IsAnyDialogQueuedOrShowing());
			Assert.DoesNotContain(zCrazyKitchenCredits.instance.credits, c => c.source == "Relationship_Reward");
			Assert.Equal(coins + 20, StartScene.Server.WalletBalance(Authentication.Session.UserID));
		}

		// A stroke over Max on the host's lines: one press through the points at these heights (world units) over the middle of
		// where he sits, taken through the map's camera, in turn.
		private static void Stroke(params float[] offsets)
		{
			Vector3 center = Relationship.Instance.VisibleCenter.position;
			IEnumerable<Vector3> points = offsets.Select(y => Camera.main.WorldToScreenPoint(center + Vector3.up * y));
			Assert.True(Program.Play("drag" + string.Concat(points.Select(p => FormattableString.Invariant($" {p.x:0} {p.y:0}")))));
			Assert.True(Program.Play("wait 30"));
		}

		// Stroking Max up and down on the map (one press turning back twice) makes him scratch (his controller's scratch state,
		// whose ScratchStarted event marks it), and the first scratch gives its reward (a life) as the press ends; a second
		// stroke scratches with no second reward; a stroke that leaves his box fails, with no scratch.
		[Fact]
		public void StrokingMaxUpAndDownOnTheMapScratchesHimAndOnlyTheFirstScratchGivesItsReward()
		{
			UserGame.StartOnTheMap(() => ZUserKeys.SetBool("HasSeenLevel1FTUE", true));
			IPlayerLives lives = SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>();
			lives.LostLife();
			lives.LostLife();
			int nLives = lives.lives;
			UserGame.RunUntil(() => !Relationship.Instance.IsWalkingToTarget && Relationship.Instance.m_Animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));	// Max sits
			List<ZGameEvent> events = new List<ZGameEvent>();
			ZEventSystem.AddListener<MecanimTracker.MecanimStateEvent>(e => events.Add(e));
			ZEventSystem.AddListener<CharacterPetEventFail>(e => events.Add(e));
			int Scratches() => events.Count(e => e is MecanimTracker.MecanimStateEvent m && m.m_StateEvent == MecanimTracker.StateEvents.ScratchStarted);

			Stroke(0f, 0.4f, -0.4f, 0.4f);
			Assert.Equal(1, Scratches());
			Assert.True(zCurrentUser.instance.GetPlayerStateDTO().HasReceivedScratchReward);
			Assert.Equal(nLives + 1, lives.lives);

			Stroke(0f, 0.4f, -0.4f, 0.4f);
			Assert.Equal(2, Scratches());
			Assert.Equal(nLives + 1, lives.lives);

			Stroke(0f, -3f, -2f, -3f, -2f);	// off him, below, for more than the half second allowed
			Assert.Single(events.OfType<CharacterPetEventFail>());
			Assert.Equal(2, Scratches());
		}
	}
}
