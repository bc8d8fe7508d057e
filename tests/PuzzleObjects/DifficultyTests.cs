using System;
using System.IO;
using System.Reflection;
using GameServer;
using leash.core.network;
using leash.core.swrve;
using leash.game;
using leash.game.progress;
using Newtonsoft.Json.Linq;
using Pets.Tests.Puzzle;
using Pets.Tests.User;
using UnityEngine;
using Xunit;

namespace Pets.Tests.PuzzleObjects
{
	public class DifficultyTests
	{
		// The offline seed table as the seed server serves it: the seeds of each level, easiest last.
		private const string kSeedTable = "{\"Level_001\":{\"aa_n_dffclty\":2,\"dffclty_0000\":[11],\"dffclty_0001\":[22]}}";

		// The game's subsystems that the difficulty manager reads (the game manager with a level selected, the player's
		// progress, lives and powerups), started the way GameStartup starts them, with the app config's game overrides.
		private static LevelRuntime StartWithLevel(int overallLevelIndex, Action<JObject> gameConfig)
		{
			UserGame.Reset();
			UserGame.EditAppConfig(config =>
			{
				JObject overrides = config["gameConfigOverrides"] as JObject;
				if (overrides == null)
				{
					overrides = new JObject();
					config["gameConfigOverrides"] = overrides;
				}
				gameConfig(overrides);
			});
			Host.Device.Install();
			Assert.True(UserGame.Start(typeof(IGameManager), typeof(IPlayerProgress), typeof(IPlayerProgressPostDLCInitialization), typeof(ISwrve), typeof(IGAEServiceSubsystem)));
			LevelRuntime level = UserGame.Get<IPlayerProgress>().GetLevelFromOverallIndex(overallLevelIndex, true);
			UserGame.Get<IGameManager>().SetSelected(level);
			return level;
		}

		// The scene's difficulty manager, with the advice and seed servers of the app config pointed at the server stand-in.
		private static DynamicDifficultyManager StartDifficulty(string advice)
		{
			string advicePath = "/advice/em/v3/platform/{0}/advice/{1}";
			StartWithLevel(0, overrides =>
			{
				overrides["DDARequestEndpointURL"] = UserGame.Server.BaseAddress + advicePath;
				overrides["DDOfflineSeedEndpoint"] = UserGame.Server.BaseAddress + "/dda/{0}/seed.txt";
			});
			UserGame.Server.PutFile("/dda/android/seed.txt", kSeedTable);
			UserGame.Server.AdviceJson = advice;
			// A fresh launch of the app: no seed table in memory yet.
			typeof(DynamicDifficultySeeds).GetField("s_OfflineSeedTable", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			typeof(DynamicDifficultySeeds).GetField("s_FetchingDifficultySeeds", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			DynamicDifficultyManager dda = new GameObject("DynamicDifficulty").AddComponent<DynamicDifficultyManager>();
			UserGame.RunUntil(() => File.Exists(Path.Combine(Application.persistentDataPath, "DDSeedTable")));
			return dda;
		}

		private static void SetupForPuzzle(DynamicDifficultyManager dda)
		{
			dda.SetupForPuzzle();
			UserGame.RunUntil(() => dda.IsSetupForPuzzleCompleted);
		}

		// The game started as the host starts it, with the advice server's answer; the player enters level 1 from its
		// map node and its pre-round popup (the game manager sets the difficulty up as the puzzle state starts).
		[Fact]
		public void EnteringALevelSeedsThePuzzleWithTheAdvicesSeedAndDifficulty()
		{
			UserGame.StartOnTheMap(() => UserGame.Server.AdviceJson = "{\"govId\":\"gov-7\",\"adviceParams\":{\"experimentVariant\":\"online_b\",\"modelOutput\":{\"seed\":77,\"tilefrag\":0.3}}}");
			string node = "pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Nodes/MapNode(Clone)";
			string play = "UIGlobal/DialogParent/PreRoundPopup(Clone)/Play";
			PuzzleBoard.WaitForButton(node);
			Assert.True(Host.Program.Play("press " + node));
			PuzzleBoard.WaitForButton(play);
			bool started = false;
			ZEventSystem.AddListener<PuzzleRoundStartEvent>(e => started = true);
			Assert.True(Host.Program.Play("press " + play));
			PuzzleBoard.RunUntil(() => started);

			DynamicDifficultyManager dda = DynamicDifficultyManager.get;
			Assert.Equal(DynamicDifficultyManager.DDASegmentGroup.SegmentGroup_Online, dda.GetSegmentGroup());
			Assert.Equal(77, dda.GetTargetPuzzleSeed());
			Assert.Equal(0.3f, dda.GetTargetPuzzleDifficulty(), 3);
			Assert.Equal("gov-7", ZUserKeys.GetString("GovID", string.Empty));
			GameServerStandIn.RecordedRequest request = Assert.Single(UserGame.Server.RequestsTo("/advice/"));
			Assert.Equal("/advice/android/DDA", request.Path);
			Assert.Contains("\"current_level\":1", request.Text);
		}

		[Fact]
		public void WithoutAdviceTheCachedOfflineSeedTableChoosesTheSeed()
		{
			DynamicDifficultyManager dda = StartDifficulty(null);

			SetupForPuzzle(dda);

			Assert.Equal(DynamicDifficultyManager.DDASegmentGroup.SegmentGroup_Offline, dda.GetSegmentGroup());
			Assert.Contains(dda.GetTargetPuzzleSeed(), new[] { 11, 22 });
			Assert.Equal(0.5f, dda.GetTargetPuzzleDifficulty(), 3);
			Assert.Equal(kSeedTable, File.ReadAllText(Path.Combine(Application.persistentDataPath, "DDSeedTable")));
		}

		[Fact]
		public void AdviceThatCannotBeReadFallsBackToTheDefaultSegment()
		{
			DynamicDifficultyManager dda = StartDifficulty("{\"govId\":\"gov-8\",\"adviceParams\":{}}");

			SetupForPuzzle(dda);

			Assert.Equal(DynamicDifficultyManager.DDASegmentGroup.SegmentGroup_Offline, dda.GetSegmentGroup());
			Assert.Contains(dda.GetTargetPuzzleSeed(), new[] { 11, 22 });
		}
	}
}
