using System.Linq;
using Host;
using leash.core.network;
using leash.core.shutdown;
using leash.core.swrve;
using leash.game;
using leash.game.progress;
using leash.game.ui;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pets.Tests.User
{
	public class MapTests
	{
		private static IPlayerProgress StartMap()
		{
			UserGame.Reset();
			Assert.True(UserGame.Start(typeof(IGameManager), typeof(IPlayerProgressPostDLCInitialization), typeof(IPlayerLives),
				typeof(ISwrve), typeof(IGAEServiceSubsystem), typeof(IShutdownHook), typeof(leash.core.iap.IIAPManager)));
			IPlayerProgress progress = UserGame.Get<IPlayerProgress>();
			progress.SimulateLevelProgressUpToIndex(1);
			return progress;
		}

		private static MapNode Node(int levelIndex)
		{
			// The node prefab: its button, wired up when the node wakes.
			GameObject go = new GameObject("MapNode" + levelIndex);
			go.SetActive(false);
			MapNode node = go.AddComponent<MapNode>();
			node.m_Button = go.AddComponent<Button>();
			go.SetActive(true);
			node.Set(levelIndex);
			return node;
		}

		[Fact]
		public void MapNodesShowTheProgressAndTappingAReachedLevelOpensIt()
		{
			IPlayerProgress progress = StartMap();
			new GameObject("UIManager").AddComponent<UIManager>();
			IGameManager game = UserGame.Get<IGameManager>();
			MapNode done = Node(0);
			MapNode next = Node(1);
			MapNode locked = Node(2);

			Assert.Equal(MapNode.eState.unlocked, done.CurrentState);
			Assert.Equal(MapNode.eState.active, next.CurrentState);
			Assert.Equal(MapNode.eState.locked, locked.CurrentState);

			locked.m_Button.onClick.Invoke();
			Assert.NotSame(progress.GetLevelFromOverallIndex(2), game.SelectedLevelRuntime);

			next.m_Button.onClick.Invoke();
			Assert.Same(progress.GetLevelFromOverallIndex(1), game.SelectedLevelRuntime);
		}

		[Fact]
		public void OnTheSagaMapTappingTheReachedLevelsNodeOpensItsPreRoundPopup()
		{
			SagaMap map = UserGame.StartOnTheMap();
			IPlayerProgress progress = UserGame.Get<IPlayerProgress>();

			// The zone's nodes, from the chapter's MapZoneConfig zone: level 1 to play, the others locked.
			MapNode[] nodes = map.GetComponentsInChildren<MapNode>();
			Assert.Equal(MapNode.eState.active, nodes[0].CurrentState);
			Assert.All(nodes.Skip(1), n => Assert.Equal(MapNode.eState.locked, n.CurrentState));

			nodes[1].m_Button.onClick.Invoke();
			StandIn.RunFrames(10);
			Assert.False(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.PreRoundPopup));

			nodes[0].m_Button.onClick.Invoke();
			UserGame.RunUntil(() => UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.PreRoundPopup));
			Assert.Same(progress.GetLevelFromOverallIndex(0), UserGame.Get<IGameManager>().SelectedLevelRuntime);
		}

		[Fact]
		public void TheMapHudsMetaMapListsTheChaptersAndTappingOneMovesTheMapToIt()
		{
			UserGame.StartOnTheMap(() => ZUserKeys.SetBool("HasSeenLevel1FTUE", true));	// past the first level's tutorial
			int transitions = 0;
			ZEventSystem.AddListener<SagaMap.SagaMapTransitionEvent>(e => transitions++);

			Assert.True(Program.Play("press UIGlobal/HUDCanvas/MapHUD(Clone)/MetaMap"));
			UserGame.RunUntil(() => Object.FindObjectOfType<Metamap>() != null && Object.FindObjectOfType<Metamap>().metaMapSegments.Count > 0);
			Metamap metamap = Object.FindObjectOfType<Metamap>();

			Assert.Equal(2, metamap.metaMapSegments.Count);
			MetamapSegment chapter = Assert.Single(metamap.metaMapSegments, s => s.m_StarCount.text == "0 / 39");	// the first chapter's 13 levels
			chapter.GetComponent<Button>().onClick.Invoke();
			UserGame.RunUntil(() => Object.FindObjectOfType<Metamap>() == null);
			Assert.Equal(1, transitions);
		}

		[Fact]
		public void TheEndOfChapterChestNeedsItsStarsAndCollectingItGivesItsGift()
		{
			IPlayerProgress progress = StartMap();
			UserGame.App("FriendFlixUser");

			// The map's rewards object, instantiated from its prefab.
			GameObject prefab = new GameObject("MapRewards");
			prefab.SetActive(false);
			prefab.AddComponent<MapRewardsData>();
			prefab.AddComponent<MapRewards>();
			GameObject chests = Object.Instantiate(prefab);
			chests.SetActive(true);
			MapRewards rewards = chests.GetComponent<MapRewards>();
			IPlayerLives lives = UserGame.Get<IPlayerLives>();
			lives.LostLife();

			// The chest after the chapter's last level: the app config's first end-of-chapter reward, for twelve stars.
			MapRewardInfo chest = rewards.CalcMapRewardInfoForLevelIndex(MapRewardType.SagaMap, 12, 0, false);
			Assert.Equal(zFriendFlixUser.GiftTypes.life, Assert.Single(chest.m_Rewards).m_GiftType);
			Assert.Equal(MapRewardRequirement.RequirementType.StarCount, Assert.Single(chest.m_AdditionalRequirements).m_Requirement);
			Assert.False(rewards.isMapRewardEarned(chest));

			progress.SimulateLevelProgressUpToIndex(13);
			Assert.True(rewards.isMapRewardEarned(chest));
			int before = lives.lives;
			rewards.collectMapReward(chest);
			UserGame.RunUntil(() => !rewards.CollectInProgress);

			Assert.Equal(before + 1, lives.lives);
			Assert.True(MapRewards.hasCollectedMapReward(chest));
			Assert.Equal(1, MapRewards.getFirstUncollectedRewardIndex(12));
		}
	}
}
