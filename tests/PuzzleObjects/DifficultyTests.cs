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
using Pets.Tests.Store;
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
		// progress, lives and powerups), started the way GameStartup starts them; then the scene's difficulty manager, with
		// the seed server serving the test's table and the advice server failing.
		private static DynamicDifficultyManager StartDifficultyWithoutAdvice()
		{
			UserGame.Reset();
			Assert.True(UserGame.Start(typeof(IGameManager), typeof(IPlayerProgress), typeof(IPlayerProgressPostDLCInitialization), typeof(ISwrve), typeof(IGAEServiceSubsystem)));
			UserGame.Get<IGameManager>().SetSelected(UserGame.Get<IPlayerProgress>().GetLevelFromOverallIndex(0, true));
			UserGame.Server.PutFile("/dda/android/seed.txt", kSeedTable);
			UserGame.Server.Fail("/advice/", 404);
			DynamicDifficultyManager dda = new GameObject("DynamicDifficulty").AddComponent<DynamicDifficultyManager>();
			UserGame.RunUntil(() => File.Exists(Path.Combine(Application.persistentDataPath, "DDSeedTable")));
			return dda;
		}

		private static void SetupForPuzzle(DynamicDifficultyManager dda)
		{
			dda.SetupForPuzzle();
			UserGame.RunUntil(() => dda.IsSetupForPuzzleCompleted);
		}

		// The player enters a level from its map node and its pre-round popup (the game manager sets the difficulty up as
		// the puzzle state starts), until the round's intro is done.
		private static void EnterLevel(string node)
		{
			string play = "UIGlobal/DialogParent/PreRoundPopup(Clone)/Play";
			PuzzleBoard.WaitForButton(node);
			Assert.True(Host.Program.Play("press " + node));
			PuzzleBoard.WaitForButton(play);
			bool started = false;
			ZEventSystem.AddListener<PuzzlePresentationEvent>(e => started |= e.type == PuzzlePresentationEvent.types.IntroComplete);
			Assert.True(Host.Program.Play("press " + play));
			PuzzleBoard.RunUntil(() => started);
		}

		// The game started as the host starts it: the advice server works out each round's seed and difficulty from the
		// level and the player's state that the game sends, and the shipped seed table's rows of that level (Level_001: four
		// rows of seed 30, the middle one first, at 0.5; one row easier, 0.25, after the player gave the round up).
		[Fact]
		public void EachRoundTakesTheAdviceOfItsLevelsSeedTableRowsForThePlayersState()
		{
			UserGame.StartOnTheMap();
			string node = "pfr_map(Clone)/MapZone_DogParkSmall(Clone)/Offset/Nodes/MapNode(Clone)";
			EnterLevel(node);

			DynamicDifficultyManager dda = DynamicDifficultyManager.get;
			Assert.Equal(DynamicDifficultyManager.DDASegmentGroup.SegmentGroup_Online, dda.GetSegmentGroup());
			Assert.Equal(30, dda.GetTargetPuzzleSeed());
			Assert.Equal(0.5f, dda.GetTargetPuzzleDifficulty(), 3);
			string govId = ZUserKeys.GetString("GovID", string.Empty);
			Assert.NotEmpty(govId);
			GameServerStandIn.RecordedRequest request = Assert.Single(UserGame.Server.RequestsTo("/advice/"));
			Assert.Equal("/advice/android/DDA", request.Path);
			Assert.Contains("\"current_level_name\":\"Level_001\"", request.Text);

			StoreGame.QuitTheRound();
			StoreGame.ClaimMaxsPrize();
			EnterLevel(node);

			Assert.Equal(30, dda.GetTargetPuzzleSeed());
			Assert.Equal(0.25f, dda.GetTargetPuzzleDifficulty(), 3);
			Assert.Contains("\"govId\":\"" + govId + "\"", UserGame.Server.RequestsTo("/advice/")[1].Text);
		}

		// Levels started by the tester (`-startuplevel N`): each round's seed and difficulty are the advice of its own
		// rows of the shipped seed table (Level_002: the middle of five rows, seed 23 at 0.6; Level_003: of two, seed 19 at 0.5;
		// Level_004: of three, seed 17 at 0.667; Level_014, the Big Dog Park's first: of five, seed 22 at 0.6).
		[Theory]
		[InlineData(2, 23, 0.6f)]
		[InlineData(3, 19, 0.5f)]
		[InlineData(4, 17, 0.667f)]
		[InlineData(14, 22, 0.6f)]
		public void LevelsEachTakeTheAdviceOfTheirOwnSeedTableRows(int level, int seed, float difficulty)
		{
			using (PuzzleBoard.Start(startupLevel: level))
			{
				DynamicDifficultyManager dda = DynamicDifficultyManager.get;
				Assert.Equal(DynamicDifficultyManager.DDASegmentGroup.SegmentGroup_Online, dda.GetSegmentGroup());
				Assert.Equal(seed, dda.GetTargetPuzzleSeed());
				Assert.Equal(difficulty, dda.GetTargetPuzzleDifficulty(), 3);
				Assert.Contains("\"current_level_name\":\"Level_" + level.ToString("D3") + "\"", Assert.Single(TestEngine.Server.RequestsTo("/advice/")).Text);
			}
		}

		// A level that the seed table has no rows for (a board of the tests' own, selected from level 1's pre-round popup):
		// the advice server answers "offline", and the game falls back to its own choice at the offline difficulty.
		[Fact]
		public void ALevelWithoutSeedTableRowsFallsBackToTheOfflineDifficulty()
		{
			using (PuzzleBoard.Start("puzzle-board-score"))
			{
				DynamicDifficultyManager dda = DynamicDifficultyManager.get;
				Assert.Equal(DynamicDifficultyManager.DDASegmentGroup.SegmentGroup_Offline, dda.GetSegmentGroup());
				Assert.Equal(0.5f, dda.GetTargetPuzzleDifficulty(), 3);
				Assert.Contains("\"current_level_name\":\"puzzle-board-score\"", Assert.Single(TestEngine.Server.RequestsTo("/advice/")).Text);
			}
		}

		[Fact]
		public void WithoutAdviceTheCachedOfflineSeedTableChoosesTheSeed()
		{
			DynamicDifficultyManager dda = StartDifficultyWithoutAdvice();

			SetupForPuzzle(dda);

			Assert.Equal(DynamicDifficultyManager.DDASegmentGroup.SegmentGroup_Offline, dda.GetSegmentGroup());
			Assert.Contains(dda.GetTargetPuzzleSeed(), new[] { 11, 22 });
			Assert.Equal(0.5f, dda.GetTargetPuzzleDifficulty(), 3);
			Assert.Equal(kSeedTable, File.ReadAllText(Path.Combine(Application.persistentDataPath, "DDSeedTable")));
		}
	}
}
