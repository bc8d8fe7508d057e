using System;
using System.IO;
using System.Linq;
using Facebook.Unity;
using Host;
using leash.game.ui;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Social
{
	// The social and settings screens as a player reaches them: the game started as the host starts it (its prefab
	// table, its Facebook account with two friends), played by the host's input lines.
	public class SocialScreensTests
	{
		private const long kSeededCoins = 100;	// a new player's coins (the app config's seededCurrency)
		private const string kTitle = "UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/";

		private static void Start(bool keepDevice = false)
		{
			TestEngine.Fresh(keepDevice);
			StartScene.Prepare(StandIn.DataPath);
			// The difficulty advice waits as long as a busy test machine needs (else level 1's board is another one).
			Newtonsoft.Json.Linq.JObject config = Newtonsoft.Json.Linq.JObject.Parse(StartScene.Server.AppConfigJson);
			config["gameConfigOverrides"]["DDARequestTimeout"] = 60;
			StartScene.Server.AppConfigJson = config.ToString();
			UnityEngine.SceneManagement.SceneManager.LoadScene(StartScene.kSceneName);
		}

		private static void RunUntil(Func<bool> condition)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(20);
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < end, "The condition did not come true; buttons: " + string.Join(", ", Program.ActiveButtons().Select(b => Program.PathOf(b.transform))));
				StandIn.RunFrames(1);
				System.Threading.Thread.Sleep(1);
			}
		}

		private static bool Shows(string path)
		{
			return Program.ActiveButtons().Any(b => Program.PathOf(b.transform) == path);
		}

		// The input line, once its button shows (and a moment more: a player cannot press it on the frame it appears).
		private static void Press(string path)
		{
			RunUntil(() => Shows(path));
			Assert.True(Program.Play("wait 10"));
			Assert.True(Program.Play("press " + path));
		}

		// The title's age gate, passed at the given age.
		private static void EnterAge(int age)
		{
			string coppa = "UIGlobal/AboveLoadingScreenParent/Coppa(Clone)/";
			RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Slider>().Any(s => s.isActiveAndEnabled));
			Assert.True(Program.Play("slide " + coppa + "AgeSlider " + age));
			Assert.True(Program.Play("press " + coppa + "Accept"));
		}

		// The title's Facebook login, and the sign-in incentive's Collect.
		private static void LogInOnTheTitle()
		{
			Press(kTitle + "Facebook");
			Press("UIGlobal/AboveLoadingScreenParent/FacebookIncentive(Clone)/Collect");
			RunUntil(() => UnityEngine.Object.FindObjectOfType<UIFacebookIncentivizedPopup>() == null);
			RunUntil(() => StartScene.Server.WalletBalance(Authentication.Session.UserID) == kSeededCoins + 50);
		}

		// A new player of the given age (logged in to Facebook on the title, if asked) plays level 1 from the title
		// (host/level1.txt) and is back on the map, where the HUD answers once level 1 is won.
		private static void PlayLevelOne(int age, bool facebook = false)
		{
			Start();
			bool introDone = false;
			ZEventSystem.AddListener<PuzzlePresentationEvent>(e => introDone |= e.type == PuzzlePresentationEvent.types.IntroComplete);
			foreach (string line in File.ReadLines(Path.Combine(StandIn.ResourcesPath, "..", "host", "level1.txt")))
			{
				string[] words = line.Split(' ');
				if (words[0] == "slide")
				{
					EnterAge(age);
					if (facebook)
					{
						LogInOnTheTitle();
					}
				}
				else if (words[0] == "press" && !line.Contains("Coppa"))
				{
					Press(line.Substring(6).Trim());
				}
				else if (words[0] == "tap" || words[0] == "drag" || words[0] == "wait")
				{
					if (words[0] != "wait")
					{
						RunUntil(() => introDone);	// the puzzle loads after the difficulty advice answers; moves wait for its intro
					}
					Assert.True(Program.Play(line));
				}
			}
			RunUntil(() => Shows(kMetaMap) && MapHud.Get != null);
		}

		private const string kMetaMap = "UIGlobal/HUDCanvas/MapHUD(Clone)/MetaMap";
		private const string kMenu = "UIGlobal/DialogParent/SlideOutSagaMenu(Clone)/";
		private const string kLeaderboard = kMenu + "Panel/Leaderboard(Clone)/";
		private const string kGift = kLeaderboard + "Entries/FriendsLeaderboardEntry(Clone)/Friend/Gift/";

		// The panel of the menu's tab that shows.
		private static string OpenTab()
		{
			Transform panel = GameObject.Find(kMenu + "Panel").transform;
			return Enumerable.Range(0, panel.childCount).Select(panel.GetChild).Single(t => t.gameObject.activeSelf).name;
		}

		[Fact]
		public void TheMapMenuOpensOnTheMetaMapForAPlayerOf12AndOnTheLeaderboardForAPlayerOf30()
		{
			PlayLevelOne(12);
			Press(kMetaMap);
			RunUntil(() => GameObject.Find(kMenu + "Panel") != null && GameObject.Find(kMenu + "Panel").transform.childCount > 0);
			Assert.Equal("Metamap(Clone)", OpenTab());
			Assert.False(Shows(kMenu + "LeaderboardTab"));
			Press(kMenu + "SettingsTab");
			Assert.Equal("Settings(Clone)", OpenTab());

			PlayLevelOne(30);
			Press(kMetaMap);
			RunUntil(() => Shows(kLeaderboard + "Invites/Facebook"));
			Assert.Equal("Leaderboard(Clone)", OpenTab());
			Assert.True(Shows(kMenu + "MetaMapTab") && Shows(kMenu + "SettingsTab"));
		}

		// Logged out, the leaderboard lists the player alone and offers Facebook's connect; connected, it ranks the player
		// and the friends by the levels the game server keeps for them.
		[Fact]
		public void TheLeaderboardsConnectLogsInAndRanksThePlayerAndTheFriendsByLevel()
		{
			PlayLevelOne(30);
			Press(kMetaMap);
			RunUntil(() => Shows(kLeaderboard + "Invites/Facebook"));
			Assert.Single(GameObject.Find(kLeaderboard + "Entries").GetComponentsInChildren<FriendsLeaderboardEntry>());

			Press(kLeaderboard + "Entries/FacebookIncentivizedSlideout(Clone)/Login");
			Press("UIGlobal/StackedDialogParent/FacebookIncentive(Clone)/Collect");
			RunUntil(() => Shows(kGift + "Send"));

			FriendsLeaderboardEntry[] rows = GameObject.Find(kLeaderboard + "Entries").GetComponentsInChildren<FriendsLeaderboardEntry>();
			Assert.Equal(3, rows.Length);
			Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => r.m_RankLabel.text));
			Assert.Contains("Fern Friend", rows[0].m_NameLabel.text);
			Assert.Equal(new[] { "Level 4", "Level 2", "Level 2" }, rows.Select(r => r.m_LevelLabel.text));
		}

		// A life for each friend from the leaderboard: each row's gift goes into its cooldown, whose press sends nothing.
		[Fact]
		public void TwoLivesGiftedFromTheLeaderboardPutBothFriendsInCooldownAndACooldownPressSendsNothing()
		{
			PlayLevelOne(30, facebook: true);
			Press(kMetaMap);
			Press(kGift + "Send");
			RunUntil(() => FB.StandInSentRequests.Count == 1 && FB.StandInSentRequests[0].Id != null);
			Press(kGift + "Send");
			RunUntil(() => Program.ActiveButtons().Count(b => Program.PathOf(b.transform) == kGift + "Cooldown") == 2);
			Press(kGift + "Cooldown");
			StandIn.RunFrames(30);

			Assert.Equal(2, FB.StandInSentRequests.Count);
			Assert.Equal(StartScene.kFriendIds, FB.StandInSentRequests.SelectMany(r => r.To).OrderBy(id => id));
			Assert.All(FB.StandInSentRequests, r => Assert.Equal("{\"life\":1,\"isrequest\":false}", r.Data));
			Assert.False(Shows(kGift + "Send"));
		}

		[Fact]
		public void APlayerOfAgeLogsInOnTheTitleTheAccountIsLinkedAndTheIncentivesCoinsAreCollected()
		{
			Start();
			EnterAge(30);
			LogInOnTheTitle();

			Assert.True(FB.IsLoggedIn);
			Assert.Equal(Authentication.Session.UserID, StartScene.Server.LinkedUserOf("facebook", FB.StandInUserId));
			Assert.False(Shows(kTitle + "Facebook"));
			Assert.True(GameObject.Find(kTitle + "Connected").activeInHierarchy);
		}
	}
}
