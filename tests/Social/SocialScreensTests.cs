using System;
using System.IO;
using System.Linq;
using Facebook.Unity;
using Host;
using leash.core.subsystems;
using leash.game.progress;
using leash.game.ui;
using Assets.Pets.Scripts;
using Pets.Tests.Store;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Social
{
	// The social and settings screens as a player reaches them: the game started as the host starts it (its prefab
	// table, its Facebook account with two friends), played by the host's input lines.
	public class SocialScreensTests : IDisposable
	{
		// Each test leaves the game stopped (the map's teardown makes objects that other suites' rigs would find).
		public void Dispose()
		{
			TestEngine.Fresh();
		}

		private const long kSeededCoins = 100;	// a new player's coins (the app config's seededCurrency)
		private const string kTitle = "UIGlobal/Splash/ChildRoot/TitleLoginNew(Clone)/";

		// (commandLine: the process's arguments, a tester's start.)
		// (keepAccounts: a new phone of the same player, whose accounts the server keeps linked.)
		private static void Start(bool keepDevice = false, bool keepAccounts = false, params string[] commandLine)
		{
			TestEngine.Fresh(keepDevice, keepAccounts);
			if (commandLine.Length > 0)
			{
				TestEngine.CommandLine(commandLine);
			}
			StartScene.Prepare(StandIn.DataPath);
			// The difficulty advice waits as long as a busy test machine needs (else level 1's board is another one).
			Newtonsoft.Json.Linq.JObject config = Newtonsoft.Json.Linq.JObject.Parse(StartScene.Server.AppConfigJson);
			config["gameConfigOverrides"]["DDARequestTimeout"] = 60;
			StartScene.Server.AppConfigJson = config.ToString();
			UnityEngine.SceneManagement.SceneManager.LoadScene(StartScene.kSceneName);
		}

		private static bool Shows(string path)
		{
			return Program.ActiveButtons().Any(b => Program.PathOf(b.transform) == path);
		}

		// The input line, once its button shows (and a moment more: a player cannot press it on the frame it appears).
		private static void Press(string path, int n = 1)
		{
			TestEngine.RunUntil(() => Program.ActiveButtons().Count(b => Program.PathOf(b.transform) == path) >= n);
			Assert.True(Program.Play("wait 10"));
			Assert.True(Program.Play("press " + path + " " + n));
		}

		// The same player starts the game again at a level (a tester's start, `-startuplevel N`) and gives its round up
		// through the pause menu, back to the map.
		private void GiveUpARoundStartedAt(string level)
		{
			Start(true, false, "-startuplevel", level);
			bool introDone = false;
			ZEventSystem.AddListener<PuzzlePresentationEvent>(e => introDone |= e.type == PuzzlePresentationEvent.types.IntroComplete);
			TestEngine.RunUntil(() => introDone);
			StoreGame.QuitTheRound();
			StoreGame.ClaimMaxsPrize();
		}

		// The title's age gate, passed at the given age.
		private static void EnterAge(int age)
		{
			string coppa = "UIGlobal/AboveLoadingScreenParent/Coppa(Clone)/";
			TestEngine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Slider>().Any(s => s.isActiveAndEnabled));
			Assert.True(Program.Play("slide " + coppa + "AgeSlider " + age));
			Assert.True(Program.Play("press " + coppa + "Accept"));
		}

		// A new player of 30 from the title to the map, the shipped login promotion's credit claimed.
		private static void ToTheMapOfAge30()
		{
			Start();
			EnterAge(30);
			Press(kTitle + "Play");
			Press("UIGlobal/AboveLoadingScreenParent/CreditConfirm(Clone)/Claim");	// the shipped login promotion's credit
			TestEngine.RunUntil(() => Shows(kMetaMap) && !UIPopupManager.Instance.IsAnyDialogQueuedOrShowing());
		}

		// The title's Facebook login, and the sign-in incentive's Collect.
		private static void LogInOnTheTitle()
		{
			Press(kTitle + "Facebook");
			Press("UIGlobal/AboveLoadingScreenParent/FacebookIncentive(Clone)/Collect");
			TestEngine.RunUntil(() => UnityEngine.Object.FindObjectOfType<UIFacebookIncentivizedPopup>() == null);
			TestEngine.RunUntil(() => StartScene.Server.WalletBalance(Authentication.Session.UserID) == kSeededCoins + 50);
		}

		// A new player of the given age (logged in to Facebook on the title, if asked) plays level 1 from the title
		// (host/level1.txt) and is back on the map, where the HUD answers once level 1 is won.
		private static void PlayLevelOne(int age, bool facebook = false, bool newPhone = false)
		{
			Start(false, newPhone);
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
						TestEngine.RunUntil(() => introDone);	// the puzzle loads after the difficulty advice answers; moves wait for its intro
					}
					Assert.True(Program.Play(line));
				}
			}
			Press("UIGlobal/DialogParent/PreRoundPopup(Clone)/Close");	// the next level's popup, opened after the win
			TestEngine.RunUntil(() => Shows(kMetaMap) && MapHud.Get != null && !UIPopupManager.Instance.IsAnyDialogQueuedOrShowing());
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
			TestEngine.RunUntil(() => GameObject.Find(kMenu + "Panel") != null && GameObject.Find(kMenu + "Panel").transform.childCount > 0);
			Assert.Equal("Metamap(Clone)", OpenTab());
			Assert.False(Shows(kMenu + "LeaderboardTab"));
			Press(kMenu + "SettingsTab");
			Assert.Equal("Settings(Clone)", OpenTab());

			PlayLevelOne(30);
			Press(kMetaMap);
			TestEngine.RunUntil(() => Shows(kLeaderboard + "Invites/Facebook"));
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
			TestEngine.RunUntil(() => Shows(kLeaderboard + "Invites/Facebook"));
			Assert.Single(GameObject.Find(kLeaderboard + "Entries").GetComponentsInChildren<FriendsLeaderboardEntry>());

			Press(kLeaderboard + "Entries/FacebookIncentivizedSlideout(Clone)/Login");
			Press("UIGlobal/StackedDialogParent/FacebookIncentive(Clone)/Collect");
			TestEngine.RunUntil(() => Shows(kGift + "Send"));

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
			TestEngine.RunUntil(() => FB.StandInSentRequests.Count == 1 && FB.StandInSentRequests[0].Id != null);
			Press(kGift + "Send");
			TestEngine.RunUntil(() => Program.ActiveButtons().Count(b => Program.PathOf(b.transform) == kGift + "Cooldown") == 2);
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

		private const string kSettings = kMenu + "Panel/Settings(Clone)/";

		// The settings' Facebook button logs in (the sign-in incentive shows over the menu, collected) and, pressed again,
		// logs out.
		[Fact]
		public void TheSettingsFacebookButtonLogsInThenOut()
		{
			PlayLevelOne(30);
			Press(kMetaMap);
			Press(kMenu + "SettingsTab");
			string facebook = kSettings + "Networks/NetworkToggleButton(Clone)";
			Press(facebook);
			Press("UIGlobal/StackedDialogParent/FacebookIncentive(Clone)/Collect");
			TestEngine.RunUntil(() => Shows(facebook));
			Assert.True(FB.IsLoggedIn);
			Assert.Equal("Log Out", GameObject.Find(facebook + "/Label").GetComponent<TMPro.TextMeshProUGUI>().text);

			Press(facebook);
			Assert.False(FB.IsLoggedIn);
			Assert.Equal("Connect", GameObject.Find(facebook + "/Label").GetComponent<TMPro.TextMeshProUGUI>().text);
		}

		// Two phones, one Facebook account. The first (its player of age), started again at level 4 by the tester (levels
		// 1 to 3 won with a star), logs in from the map's sign-in incentive. A new phone (a new data folder: a new device id, a new player) wins
		// level 1 and logs in to the same account from the settings: the game server answers that another player has it
		// (409, conflictUserId) and, as the new phone has progress, the game asks Keep or Reload. Keep keeps the new phone's
		// player and logs out of Facebook; logged in again, Reload moves the phone to the first phone's player, whose saved
		// state the game merges with the phone's as it merges a cloud save (MergeUserGameState: the greater score of each
		// level) and saves; the first phone, started again, loads that progress from the server.
		[Fact]
		public void ANewPhoneOnTheSameFacebookAccountMeetsTheLinkConflictAndReloadMergesBothPhonesProgress()
		{
			ToTheMapOfAge30();
			GiveUpARoundStartedAt("4");
			Press(kIncentive + "Login");
			Press("UIGlobal/StackedDialogParent/FacebookIncentive(Clone)/Collect");
			string firstPhone = StandIn.DataPath;
			string user = Authentication.Session.UserID;
			TestEngine.RunUntil(() => StartScene.Server.LinkedUserOf("facebook", FB.StandInUserId) == user);
			int[] first = Scores(3);
			Assert.DoesNotContain(0, first);

			PlayLevelOne(30, newPhone: true);
			string newUser = Authentication.Session.UserID;
			Assert.NotEqual(user, newUser);
			int won = Scores(1)[0];
			Assert.True(won > first[0]);	// level 1 won better than the tester's start wins it
			Assert.Equal(new[] { won, 0, 0 }, Scores(3));
			int[] merged = { won, first[1], first[2] };
			Press(kMetaMap);
			Press(kMenu + "SettingsTab");
			string facebook = kSettings + "Networks/NetworkToggleButton(Clone)";
			string dialog = "UIGlobal/StackedDialogParent/SmallTwoButtonDialog(Clone)/";
			Press(facebook);
			Press(dialog + "Choices/Choice0");	// Keep
			TestEngine.RunUntil(() => !FB.IsLoggedIn);
			Assert.Equal(newUser, Authentication.Session.UserID);
			Assert.Equal(user, StartScene.Server.LinkedUserOf("facebook", FB.StandInUserId));
			Press(facebook);
			TestEngine.RunUntil(() => Shows(dialog + "Choices/Choice1"));
			Assert.Equal("Account Already Linked", GameObject.Find(dialog + "Title").GetComponent<TMPro.TextMeshProUGUI>().text);
			Press(dialog + "Choices/Choice1");	// Reload
			TestEngine.RunUntil(() => Authentication.Session != null && Authentication.Session.UserID == user && Scores(3)[1] > 0);	// signed in again, its state loaded
			Assert.Equal(merged, Scores(3));

			// The first phone again: its data folder, the game started on it loads the merged progress.
			TestEngine.Fresh(keepDevice: true);
			StandIn.DataPath = firstPhone;
			Samite.Initialize();
			StartScene.Prepare(StandIn.DataPath);
			UnityEngine.SceneManagement.SceneManager.LoadScene(StartScene.kSceneName);
			Press(kTitle + "Play");
			TestEngine.RunUntil(() => Shows(kMetaMap) && Authentication.Session != null);
			Assert.Equal(user, Authentication.Session.UserID);
			Assert.Equal(merged, Scores(3));
		}

		// The scores of the first levels in the player's progress.
		private static int[] Scores(int levels)
		{
			return Enumerable.Range(0, levels).Select(i => GameSystems.Get<IPlayerProgress>().GetLevelFromOverallIndex(i).Score).ToArray();
		}

		// The settings' music and effects switches silence them, and their checkmarks go out. The game started again on the
		// same device, once the switches' saves have reached the game server (whose copy the start loads), keeps them silent.
		[Fact]
		public void TheMusicAndEffectsSwitchesSilenceThemAndAreKeptAfterARestart()
		{
			PlayLevelOne(12);
			Press(kMetaMap);
			Press(kMenu + "SettingsTab");
			string saves = "/rest/user/" + Authentication.Session.UserID + "/gamestate";
			foreach (string sound in new[] { "Music", "SFX" })	// each switch's save reaches the server
			{
				int posted = StartScene.Server.RequestsTo(saves).Count(r => r.Method == "POST");
				Press(kSettings + "Sound/" + sound);
				TestEngine.RunUntil(() => StartScene.Server.RequestsTo(saves).Count(r => r.Method == "POST") > posted);
			}

			IAudioManager audio = GameSystems.Get<IAudioManager>();
			Assert.Equal(0f, audio.GetVolumeForMusic());
			Assert.Equal(0f, audio.GetVolumeForSFX());
			Assert.Null(GameObject.Find(kSettings + "Sound/Music/Checkmark"));
			Assert.Null(GameObject.Find(kSettings + "Sound/SFX/Checkmark"));

			Start(keepDevice: true);
			Press(kTitle + "Play");
			TestEngine.RunUntil(() => Shows(kMetaMap) && MapHud.Get != null && !UIPopupManager.Instance.IsAnyDialogQueuedOrShowing());
			audio = GameSystems.Get<IAudioManager>();
			Assert.Equal(0f, audio.GetVolumeForMusic());
			Assert.Equal(0f, audio.GetVolumeForSFX());
		}

		// The sign-in incentive offered on the map (Resources/Config/DialogConfig.json: at the map's load, to a player of
		// age not logged in to Facebook who has won two levels): a player of 30 on the title, started again at level 3 (a
		// tester's start, `-startuplevel 3`: levels 1 and 2 won), whose round is given up; its Login logs in.
		[Fact]
		public void TheMapOffersTheSignInIncentiveToAPlayerOfAgeNotLoggedIn()
		{
			ToTheMapOfAge30();
			Assert.False(Shows(kIncentive + "Login"));	// no level won yet

			GiveUpARoundStartedAt("3");
			Press(kIncentive + "Login");
			TestEngine.RunUntil(() => FB.IsLoggedIn && Shows("UIGlobal/StackedDialogParent/FacebookIncentive(Clone)/Collect"));	// its reward
		}

		private const string kIncentive = "UIGlobal/DialogParent/FacebookIncentive(Clone)/";

		private const string kLives = "UIGlobal/DialogParent/NoMoreLivesPopup(Clone)/";
		private const string kAsk = "UIGlobal/StackedDialogParent/AskForLives(Clone)/";

		// Out of lives (level 1 given up five times), its node opens the lives popup; its Ask lists the friends, all chosen:
		// with nobody chosen, Send is refused and the dialog stays; with both chosen, they are asked for a life.
		[Fact]
		public void OutOfLivesAskWithNobodyChosenIsRefusedThenBothFriendsAreAsked()
		{
			PlayLevelOne(30, facebook: true);
			IPlayerLives lives = GameSystems.Get<IPlayerLives>();
			StoreGame.LoseALife();
			StoreGame.ClaimMaxsPrize();
			while (!lives.outOfLives)
			{
				StoreGame.LoseALife();
			}
			Press(kNodes);
			Press(kLives + "AskFriends/Ask");
			TestEngine.RunUntil(() => Shows(kAsk + "Grid/InviteFriendItem"));
			Assert.Equal(2, Program.ActiveButtons().Count(b => Program.PathOf(b.transform) == kAsk + "Grid/InviteFriendItem"));

			Press(kAsk + "SelectAll");
			Press(kAsk + "Send");
			StandIn.RunFrames(30);
			Assert.True(Shows(kAsk + "Send"));
			Assert.True(Assert.Single(FB.StandInSentRequests).Cancelled);

			Press(kAsk + "Grid/InviteFriendItem");
			Press(kAsk + "Grid/InviteFriendItem", 2);
			Press(kAsk + "Send");
			TestEngine.RunUntil(() => !Shows(kAsk + "Send"));
			FB.StandInAppRequest asked = FB.StandInSentRequests[1];
			Assert.Equal(StartScene.kFriendIds, asked.To.OrderBy(id => id));
			Assert.Equal("{\"life\":1,\"isrequest\":true}", asked.Data);
			Assert.NotNull(asked.Id);
		}

		private const string kNodes = "pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Nodes/MapNode(Clone)";
		private const string kMessages = "UIGlobal/DialogParent/MessageCenter(Clone)/";

		// The mail opens the message centre: the life a friend sent and the other's ask; fulfilling the ask sends that friend
		// a life.
		[Fact]
		public void TheMessageCentreShowsTheReceivedRequestsAndFulfillingAnAskSendsItsLife()
		{
			PlayLevelOne(30, facebook: true);
			Press("UIGlobal/HUDCanvas/MapHUD(Clone)/Mail");
			TestEngine.RunUntil(() => Shows(kMessages + "Grid/FriendGift(Clone)/Unfulfilled/Fulfill"));
			UIFriendGift[] rows = GameObject.Find(kMessages + "Grid").GetComponentsInChildren<UIFriendGift>();
			Assert.Equal(2, rows.Length);
			UIFriendGift ask = rows.Single(r => r.AppRequest.Data.IsRequest);
			Assert.Equal(StartScene.kFriendIds[1], ask.AppRequest.Info.From.Id);

			Press(kMessages + "Grid/FriendGift(Clone)/Unfulfilled/Fulfill", Array.IndexOf(rows, ask) + 1);
			TestEngine.RunUntil(() => ask.IsFulfilled);
			FB.StandInAppRequest sent = Assert.Single(FB.StandInSentRequests);
			Assert.Equal(new[] { StartScene.kFriendIds[1] }, sent.To);
			Assert.Equal("{\"life\":1,\"isrequest\":false}", sent.Data);
			Assert.True(FB.StandInReceivedRequests.Single(r => r.FromId == StartScene.kFriendIds[1]).Deleted);
		}

		// The leaderboard's Facebook invite with nobody chosen in the friend picker: the request is cancelled, and no
		// connection error shows.
		[Fact]
		public void AnInviteWithNobodyChosenIsCancelledQuietly()
		{
			PlayLevelOne(30, facebook: true);
			Press(kMetaMap);
			Press(kLeaderboard + "Invites/Facebook");
			TestEngine.RunUntil(() => FB.StandInSentRequests.Count == 1);
			StandIn.RunFrames(30);

			Assert.True(FB.StandInSentRequests[0].Cancelled);
			Assert.False(UIPopupManager.Instance.IsDialogTypeQueuedOrShowing(UIDialogType.OKPopup));
			Assert.True(Shows(kLeaderboard + "Invites/Facebook"));
		}
	}
}
