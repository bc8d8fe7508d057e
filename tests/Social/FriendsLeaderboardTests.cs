using System.IO;
using com.ea.pets.model.proto;
using leash.core.localization.ui;
using leash.core.network;
using leash.core.swrve;
using leash.game.progress;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using leash.core.subsystems;
using leash.game.scores;
using Pets.Tests.User;
using Xunit;

namespace Pets.Tests.Social
{
	public class FriendsLeaderboardTests : SocialTest
	{
		private static FriendsLeaderboardEntry EntryRow(string name)
		{
			GameObject row = new GameObject(name);
			FriendsLeaderboardEntry entry = row.AddComponent<FriendsLeaderboardEntry>();
			entry.m_NameLabel = new GameObject("Name").AddComponent<TMPro_LocalizedLabel>();
			entry.m_RankLabel = new GameObject("Rank").AddComponent<TMPro_LocalizedLabel>();
			entry.m_LevelLabel = new GameObject("Level").AddComponent<TMPro_LocalizedLabel>();
			entry.m_GiftComponent = new GameObject("Gift").AddComponent<UISendGiftButton>();
			foreach (Component part in new Component[] { entry.m_NameLabel, entry.m_RankLabel, entry.m_LevelLabel, entry.m_GiftComponent })
			{
				part.transform.SetParent(row.transform, false);
			}
			return entry;
		}

		[Fact]
		public void TheFriendsLeaderboardRanksTheFriendsAndThePlayerByLevel()
		{
			SocialGame.Start(config => config["leaderboardSettings"] = new JObject { { "topPlayersCount", 10 }, { "aboveAndBelowCount", 2 } },
				typeof(IScoreManager), typeof(IPlayerProgress), typeof(IPlayerProgressPostDLCInitialization), typeof(ISwrve), typeof(IGAEServiceSubsystem));
			UserGame.Server.PutState(SocialGame.FriendId, Host.StartScene.FriendState(900, 1200, 700));
			bool? signedIn = null;
			Authentication.LoginUser(ok => signedIn = ok, false);
			SocialGame.RunUntil(() => signedIn.HasValue);
			bool updated = false;
			GameSystems.Get<IScoreManager>().Updated += () => updated = true;
			SocialGame.LogInWithFriend();
			SocialGame.RunUntil(() => updated);

			GameObject board = new GameObject("FriendsLeaderboard");
			board.SetActive(false);
			FriendsLeaderboard leaderboard = board.AddComponent<FriendsLeaderboard>();
			leaderboard.FriendEntryPrefab = EntryRow("Entry").gameObject;
			leaderboard.EntriesParent = new GameObject("Entries");
			leaderboard.ScrollArea = board.AddComponent<ScrollRect>();
			board.SetActive(true);
			StandIn.RunFrames(1);

			FriendsLeaderboardEntry[] rows = leaderboard.EntriesParent.GetComponentsInChildren<FriendsLeaderboardEntry>();
			Assert.Equal(2, rows.Length);
			Assert.Contains("Fern Friend", rows[0].m_NameLabel.text);
			Assert.Equal("1", rows[0].m_RankLabel.text);
			Assert.Equal("2", rows[1].m_RankLabel.text);
		}

		[Fact]
		public void TheLeaderboardResourceFeedsScoreManagerTheFriendsLevels()
		{
			SocialGame.Start(typeof(IScoreManager));
			UserGame.Server.PutState(SocialGame.FriendId, Host.StartScene.FriendState(900, 1200, 700));
			bool? signedIn = null;
			Authentication.LoginUser(ok => signedIn = ok, false);
			SocialGame.RunUntil(() => signedIn.HasValue);
			IScoreManager scores = GameSystems.Get<IScoreManager>();
			bool updated = false;
			scores.Updated += () => updated = true;

			SocialGame.LogInWithFriend();
			SocialGame.RunUntil(() => updated);

			Assert.Equal(4, scores.GetMapLevelNumberForUser(SocialGame.FriendId));
			Assert.Equal(1200, scores.GetScoreForUser(1, SocialGame.FriendId));
			Assert.Equal(0, scores.GetMapLevelNumberForUser("300000000000003"));
		}
	}
}
