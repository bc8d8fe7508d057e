using System;
using System.IO;
using System.Linq;
using System.Threading;
using Host;
using leash.core.localization.ui;
using UnityEngine;
using Xunit;

namespace Pets.Tests.Store
{
	// The game as the host starts it for a new player on a new device, played by the host's input lines: the title, level 1
	// (host/level1.txt) and back to the map, where the HUD takes presses once level 1's FTUE is over and level 2's popup is closed.
	internal static class StoreGame
	{
		public const string kCoinMeter = "UIGlobal/HUDCanvas/MapHUD(Clone)/NoAdAnchor/TopElements/Coins";

		public static void ToTheMap()
		{
			TestEngine.Fresh();
			StartScene.Prepare(StandIn.DataPath);
			bool roundStarted = false;
			ZEventSystem.AddListener<PuzzlePresentationEvent>(e => roundStarted |= e.type == PuzzlePresentationEvent.types.IntroComplete);
			UnityEngine.SceneManagement.SceneManager.LoadScene(StartScene.kSceneName);
			foreach (string line in File.ReadLines(RepositoryFile("host/level1.txt")))
			{
				// The game answers the server in real time: a line waits for what it acts on.
				string[] words = line.Split(' ');
				if (words[0] == "press" && words[1].StartsWith("pfr_map"))
				{
					// Level 1's node once the map's tutorial points at it (Max walked there), as a player waits for it: its Play
					// ends the tutorial, which would otherwise come back on the next map and turn the HUD off.
					TestEngine.RunUntil(() => leash.core.subsystems.GameSystems.Get<leash.game.ui.IUIGlobal>().isInFTUE());
				}
				if (words[0] == "press")
				{
					WaitForButton(line.Substring(6).Trim());
				}
				else if (words[0] == "slide")
				{
					TestEngine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Slider>().Any(s => s.isActiveAndEnabled && Program.PathOf(s.transform) == words[1]));
				}
				else if ((words[0] == "tap" || words[0] == "drag") && !roundStarted)
				{
					TestEngine.RunUntil(() => roundStarted);	// the round's intro (its goal's banner) is over
				}
				if (!Program.Play(line.Trim()))
				{
					break;
				}
			}
			Press("UIGlobal/DialogParent/PreRoundPopup(Clone)/Close");	// level 2's, which opens by itself once it is unlocked
			WaitForButton(kCoinMeter);
		}

		// A tester's start at a level (`-startuplevel N`): its round, once its intro is over and the board takes input (its
		// goal's banner gone).
		public static void StartTheRound(int level)
		{
			TestEngine.Fresh();
			TestEngine.CommandLine("-startuplevel", level.ToString());
			bool introDone = false;
			ZEventSystem.AddListener<PuzzlePresentationEvent>(e => introDone |= e.type == PuzzlePresentationEvent.types.IntroComplete);
			StartScene.Prepare(StandIn.DataPath);
			UnityEngine.SceneManagement.SceneManager.LoadScene(StartScene.kSceneName);
			TestEngine.RunUntil(() => introDone, 60);
		}

		// The round's moves, each a match the board offers dragged on the screen (the next one when the last did not take),
		// until done or after the given number of drags.
		public static void PlayMatches(Func<bool> done, int tries)
		{
			global::Puzzle puzzle = global::Puzzle.get;
			for (int i = 0, missed = 0; i < tries && !done(); i++)
			{
				int moves = puzzle.movesEvent.movesLeft;
				MatchThree.CBoardAnalyzer.CPotentialMatch move = puzzle.MatchThree_GetBoardAnalyzer().GetPotentialMatches().Where(m => m.m_pBlocks != null && m.m_pBlocks.Count > 0).ElementAt(missed);
				Vector2 from = Program.ScreenOf(puzzle, move.m_crFrom), to = Program.ScreenOf(puzzle, move.m_crTo);
				Assert.True(Program.Play(FormattableString.Invariant($"drag {from.x:0} {from.y:0} {to.x:0} {to.y:0}")));
				Assert.True(Program.Play("wait 200"));
				missed = puzzle.movesEvent.movesLeft == moves ? missed + 1 : 0;
			}
		}

		// A player who has had the shipped login promotion: its receipt kept on the device (as a player without a
		// cloud save keeps it), so that it is not given again.
		public static void HadTheLoginPromotion()
		{
			zCurrentUser.instance.setString("LocalLoginPromoReceipts", "[{\"Name\":\"WelcomeBonus\",\"Reward\":\"IAPCoinBonus24hours\",\"Quantity\":50,\"AcceptTime\":\"2020-01-01T00:00:00Z\",\"PromoExpireTime\":\"2100-01-01T00:00:00Z\"}]", UserDataStore.Local);
		}

		// Presses the button once it shows.
		public static void Press(string path)
		{
			WaitForButton(path);
			Assert.True(Program.Play("press " + path));
		}

		// The round quit from its pause menu, through the quit's confirm (a life lost).
		public static void QuitTheRound()
		{
			Press("UIGlobal/HUDCanvas/GameHUD(Clone)/Pause");
			Press("UIGlobal/DialogParent/PauseMenu(Clone)/Quit");
			Press("UIGlobal/DialogParent/PauseQuitConfirm(Clone)/Quit");
		}

		// A round of level 1 (the map's first node; or of the level whose pre-round popup is open) quit from its pause menu: its
		// life is lost, and the map is back.
		public static void LoseALife(bool popupOpen = false)
		{
			bool introDone = false;
			ZEventSystem.EventDelegate<PuzzlePresentationEvent> onIntro = e => introDone |= e.type == PuzzlePresentationEvent.types.IntroComplete;
			ZEventSystem.AddListener(onIntro);
			if (!popupOpen)
			{
				Press("pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Nodes/MapNode(Clone)");
			}
			Press("UIGlobal/DialogParent/PreRoundPopup(Clone)/Play");
			TestEngine.RunUntil(() => introDone);	// the round can be paused once its intro is done
			ZEventSystem.RemoveListener(onIntro);
			QuitTheRound();
			WaitForButton(kCoinMeter);
		}

		// Max's prize back on the map after the first round lost in a row (the app config's rubber-band reward, 20 coins): its
		// credit claimed, until the wallet has it.
		public static void ClaimMaxsPrize()
		{
			long coins = StartScene.Server.WalletBalance(Authentication.Session.UserID);
			Press("UIGlobal/DialogParent/CreditConfirm(Clone)/Claim");
			TestEngine.RunUntil(() => StartScene.Server.WalletBalance(Authentication.Session.UserID) == coins + 20);
		}

		// Until the button shows, and a moment more (a player cannot press it on the frame it appears).
		public static void WaitForButton(string path)
		{
			TestEngine.RunUntil(() => Program.ActiveButtons().Any(b => Program.PathOf(b.transform) == path));
			Assert.True(Program.Play("wait 10"));
		}

		public static bool Shows(string path)
		{
			GameObject go = GameObject.Find(path);
			return go != null && go.activeInHierarchy;
		}

		// The text of the label at the path.
		public static string Text(string path)
		{
			GameObject go = GameObject.Find(path);
			UnityEngine.UI.Text text = go.GetComponent<UnityEngine.UI.Text>();
			return text != null ? text.text : go.GetComponent<TMPro_LocalizedLabel>().text;
		}

		private static string RepositoryFile(string relative, [System.Runtime.CompilerServices.CallerFilePath] string thisFile = "")
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", relative));
		}
	}
}
