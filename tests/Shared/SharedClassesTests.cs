using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using com.ea.pets.model.proto;
using leash.core.config;
using leash.core.subsystems;
using leash.game.puzzle;
using UnityEngine;
using Xunit;
using Serializer = com.ea.pets.model.Serializer;

namespace Pets.Tests.Shared
{
	public class SharedClassesTests
	{
		// The data the game ships: Resources/ at the repository's root.
		private static string RepositoryResources([CallerFilePath] string thisFile = "")
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", "..", "Resources"));
		}

		// Runs the frame loop with an InputTracker in the scene and records what it raises, as "kind x,y".
		private sealed class InputRecorder : IDisposable
		{
			public readonly List<string> Events = new List<string>();
			public InputGestureEvent.eGesture Gesture = InputGestureEvent.eGesture.None;

			public InputRecorder()
			{
				TestEngine.Fresh();	// an earlier test's input tracker forgotten too
				new GameObject("Input").AddComponent<InputTracker>();
				ZEventSystem.AddListener<InputStartEvent>(OnStart);
				ZEventSystem.AddListener<InputMoveEvent>(OnMove);
				ZEventSystem.AddListener<InputStopEvent>(OnStop);
				ZEventSystem.AddListener<InputGestureEvent>(OnGesture);
			}

			public void Touch(int finger, TouchPhase phase, float x, float y)
			{
				Input.StandInTouch(finger, phase, new Vector2(x, y));
				StandIn.RunFrames(1);
			}

			private void OnStart(InputStartEvent e) { Events.Add("start " + e.start.x + "," + e.start.y); }
			private void OnMove(InputMoveEvent e) { Events.Add("move " + e.posTime.m_vPos.x + "," + e.posTime.m_vPos.y); }
			private void OnStop(InputStopEvent e) { Events.Add("stop " + e.posTime.m_vPos.x + "," + e.posTime.m_vPos.y); }
			private void OnGesture(InputGestureEvent e) { Gesture = e.gesture; }

			public void Dispose()
			{
				ZEventSystem.RemoveListener<InputStartEvent>(OnStart);
				ZEventSystem.RemoveListener<InputMoveEvent>(OnMove);
				ZEventSystem.RemoveListener<InputStopEvent>(OnStop);
				ZEventSystem.RemoveListener<InputGestureEvent>(OnGesture);
				Input.StandInReset();
			}
		}

		[Fact]
		public void InputTrackerTurnsAFedTouchIntoStartMoveAndStopEvents()
		{
			using (InputRecorder input = new InputRecorder())
			{
				input.Touch(0, TouchPhase.Began, 500, 800);
				input.Touch(0, TouchPhase.Moved, 500, 1200);
				input.Touch(0, TouchPhase.Ended, 500, 1200);

				Assert.Equal(new[] { "start 500,800", "move 500,800", "move 500,1200", "stop 500,1200" }, input.Events);
				Assert.Equal(InputGestureEvent.eGesture.SwipeUp, input.Gesture);
			}
		}

		[Fact]
		public void InputTrackerReportsATapAndSkipsMovesUnderTheThreshold()
		{
			using (InputRecorder input = new InputRecorder())
			{
				input.Touch(0, TouchPhase.Began, 500, 800);
				input.Touch(0, TouchPhase.Moved, 502, 801);
				input.Touch(0, TouchPhase.Ended, 502, 801);

				Assert.Equal(new[] { "start 500,800", "move 500,800", "stop 502,801" }, input.Events);
				Assert.Equal(InputGestureEvent.eGesture.Tap, input.Gesture);
			}
		}

		[Fact]
		public void ASecondFingerEndsThePressUnlessMultitouchIsIgnored()
		{
			using (InputRecorder input = new InputRecorder())
			{
				input.Touch(0, TouchPhase.Began, 100, 100);
				input.Touch(1, TouchPhase.Began, 900, 900);
				input.Touch(0, TouchPhase.Moved, 100, 600);

				Assert.Equal(new[] { "start 100,100", "move 100,100", "stop 100,100" }, input.Events);
				Assert.Equal(InputGestureEvent.eGesture.None, input.Gesture);

				input.Touch(0, TouchPhase.Ended, 100, 600);
				input.Touch(1, TouchPhase.Ended, 900, 900);
				input.Events.Clear();
				InputTracker.Get.m_IgnoreMultitouch = true;

				input.Touch(0, TouchPhase.Began, 100, 100);
				input.Touch(1, TouchPhase.Began, 900, 900);
				input.Touch(0, TouchPhase.Moved, 100, 600);

				Assert.Equal(new[] { "start 100,100", "move 100,100", "move 100,600" }, input.Events);
			}
		}

		[Fact]
		public void ConfigAssetsAndTheGameConfigAnswerFromTheShippedFiles()
		{
			StandIn.Reset();
			StandIn.ResourcesPath = RepositoryResources();
			GameSystems.Instance.Shutdown();

			MapZoneConfig zones = ConfigAsset<MapZoneConfig>.Instance;
			Assert.Same(zones, ConfigAsset<MapZoneConfig>.Instance);
			Assert.False(string.IsNullOrEmpty(zones.GetMapZoneData(MapZoneConfig.MapZoneType.DogParkSmall).m_SagaMapAsset.AssetName));

			// The game config subsystem, registered as GameStartup registers it.
			Type gameConfigManager = typeof(IGameConfigManager).Assembly.GetType("leash.core.config.GameConfigManager", true);
			var defs = new SubsystemContainer.CreatorDefinitions();
			defs.Register<IGameConfigManager>(() => (IGameConfigManager)Activator.CreateInstance(gameConfigManager, true));
			InitializeResult result = InitializeResult.None;
			GameSystems.Instance.Initialize(defs, new List<ISubsystem>(), r => result = r);
			for (int i = 0; i < 20 && result == InitializeResult.None; i++)
			{
				StandIn.RunFrames(1);
			}

			Assert.Equal(InitializeResult.Success, result);
			Assert.True(Config.getValue("EnableNotificationPrompt", false));
			Assert.Equal("absent", Config.getValue("NoSuchKey", "absent"));
			GameSystems.Instance.Shutdown();
		}

		[Fact]
		public void ASaveMessageRoundTripsThroughTheGamesSerializer()
		{
			PlayerStateDTO state = new PlayerStateDTO();
			state.LastCompletedLevelIndex = 7;
			state.SwrveUserId = "swrve-42";
			state.LevelHighScores.AddRange(new[] { 1200, 3400 });
			state.PlayerLives = new PlayerLivesDTO { LivesCount = 3, NextLifeRefreshTicks = 636000000000000000L };
			ChapterSaveData chapter = new ChapterSaveData { GatePassed = true };
			chapter.Levels.Add(new LevelSaveData { Scores = 3400, Stars = 2 });
			state.PlayerProgress = new PlayerProgressSaveData();
			state.PlayerProgress.Chapters.Add(chapter);

			Serializer serializer = new Serializer();
			MemoryStream stream = new MemoryStream();
			serializer.Serialize(stream, state);
			stream.Position = 0;
			PlayerStateDTO loaded = (PlayerStateDTO)serializer.Deserialize(stream, null, typeof(PlayerStateDTO));

			Assert.Equal(7, loaded.LastCompletedLevelIndex);
			Assert.Equal("swrve-42", loaded.SwrveUserId);
			Assert.Equal(new[] { 1200, 3400 }, loaded.LevelHighScores);
			Assert.Equal(3, loaded.PlayerLives.LivesCount);
			Assert.Equal(636000000000000000L, loaded.PlayerLives.NextLifeRefreshTicks);
			Assert.True(loaded.PlayerProgress.Chapters[0].GatePassed);
			Assert.Equal(2, loaded.PlayerProgress.Chapters[0].Levels[0].Stars);
			Assert.Equal(3400, loaded.PlayerProgress.Chapters[0].Levels[0].Scores);
		}
	}
}
