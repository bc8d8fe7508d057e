using System.Collections.Generic;
using System.Linq;
using Assets.Pets.Scripts;
using leash.core.subsystems;
using leash.game.localization;
using Pets.Tests.Puzzle;
using Pets.Tests.User;
using UnityEngine;
using WelmeRa;
using Xunit;

namespace Pets.Tests.LocAudio
{
	public class AudioTests
	{
		// Localization and audio as GameStartup registers them, up in GameSystems.
		private static IAudioManager StartAudio()
		{
			LocalizationTests.StartLocalization(d => d.Register<IAudioManager, AudioManager>());
			AudioController.StandInReset();
			IAudioManager audio = GameSystems.Get<IAudioManager>();
			Assert.NotNull(audio);
			return audio;
		}

		private static AudioObject LastPlayed()
		{
			List<AudioObject> played = AudioController.StandInPlayHistory;
			return played[played.Count - 1];
		}

		private static void Mecanim(MecanimTracker.StateEvents stateEvent, string param)
		{
			ZEventSystem.Raise(new MecanimTracker.MecanimStateEvent(stateEvent, null, param));
		}

		[Fact]
		public void AudioManagerPlaysSoundMusicAndVoiceAndFollowsMecanimStateEvents()
		{
			IAudioManager audio = StartAudio();

			audio.PlaySFX("sfx_match");
			Assert.Equal("sfx_match", LastPlayed().audioID);

			Mecanim(MecanimTracker.StateEvents.PlayMusic, "mu_map");
			Assert.True(audio.IsPlaying("mu_map"));

			Mecanim(MecanimTracker.StateEvents.PlayVOSFX, "max_hello");
			Assert.Equal("en_max_hello", LastPlayed().audioID);

			Mecanim(MecanimTracker.StateEvents.ChangeMusicState, "mu_intro,mu_puzzle");
			Assert.Equal("mu_puzzle", AudioController.GetCurrentMusic().audioID);

			audio.SetPauseState(true);
			Assert.True(AudioController.GetCurrentMusic().IsPaused());
			audio.SetPauseState(false);

			Mecanim(MecanimTracker.StateEvents.StopAudioMusic, "");
			Assert.Null(AudioController.GetCurrentMusic());
		}

		[Fact]
		public void UserLoadedAppliesTheSavedMusicAndSfxSwitches()
		{
			IAudioManager audio = StartAudio();
			ZUserKeys.SetBool("EnableMusic", false);
			ZUserKeys.SetBool("EnableSfx", true);

			ZEventSystem.Raise(new UserLoaded());

			Assert.Equal(0f, audio.GetVolumeForMusic());
			Assert.Equal(0f, AudioController.GetAudioMusicVolume());
			Assert.Equal(1f, audio.GetVolumeForSFX());
		}

		[Fact]
		public void SfxFlagsPlayAtMusicVolumeOrSilenceTheMusicUntilTheSoundEnds()
		{
			IAudioManager audio = StartAudio();
			audio.SetVolumeForMusic(0.5f);
			audio.PlayMusic("mu_map");

			audio.PlaySFX("sting_gameplay_lose", SFXFlags.PlayAtMusicVolume);
			Assert.Equal(0.5f, LastPlayed().volume);

			audio.PlaySFX("sting_gameplay_score", SFXFlags.SilenceMusicWhilePlaying);
			Assert.True(AudioController.GetCurrentMusic().IsPaused());
			StandIn.RunFrames(2);
			Assert.False(AudioController.GetCurrentMusic().IsPaused());
		}

		[Fact]
		public void MusicIsMutedWithoutAudioFocusAndDucksToHalfVolume()
		{
			IAudioManager audio = StartAudio();
			var focus = new List<bool>();
			ZEventSystem.EventDelegate<AudioFocusEvent> onFocus = e => focus.Add(e.GainedFocus);
			ZEventSystem.AddListener(onFocus);
			Host.Device.AudioFocusGranted = false;	// another app holds the audio focus
			try
			{
				// The device denies the focus request, so the music is muted.
				audio.SetVolumeForMusic(1f);
				Assert.Equal(0f, audio.GetSystemVolume());
				Assert.Equal(0f, AudioController.GetAudioMusicVolume());

				audio.RestoreMusicVolume();
				Assert.Equal(1f, AudioController.GetAudioMusicVolume());

				audio.DuckMusic();
				StandIn.RunFrames(15);
				Assert.Equal(0.5f, audio.GetSystemVolume());
				Assert.Equal(0.5f, AudioController.GetAudioMusicVolume());

				audio.RestoreMusicVolume();
				StandIn.RunFrames(15);
				Assert.Equal(1f, AudioController.GetAudioMusicVolume());
				Assert.Equal(new[] { false, true }, focus);
			}
			finally
			{
				Host.Device.AudioFocusGranted = true;
				ZEventSystem.RemoveListener(onFocus);
			}
		}

		[Fact]
		public void GameAudioScriptTurnsGameEventsIntoSounds()
		{
			Samite.Initialize();
			LocalizationTests.StartLocalization(d =>
			{
				d.Register<IAudioManager, AudioManager>();
				d.Register<IPlayerPrefs, PlayerPrefsSubsystem>();
			});
			AudioController.StandInReset();
			ZUserKeys.SetBool("EnableMusic", true);
			ZUserKeys.SetBool("EnableSfx", true);
			new GameObject("GameAudio").AddComponent<GameAudioScript>();

			ZEventSystem.Raise(new PieceSelectionEvent(PieceSelectionEvent.EType.swap, null));
			Assert.Equal("sfx_puzzle_piece_swap", LastPlayed().audioID);

			ZEventSystem.Raise(new PlaySoundEvent("sfx_combo_parakeet_peck"));
			Assert.Equal("sfx_combo_parakeet_peck", LastPlayed().audioID);

			ZUserKeys.SetBool("EnableSfx", false);
			ZEventSystem.Raise(new ToggleSfxEvent());
			Assert.Equal(0f, AudioController.GetAudioSFXVolume());
		}

		[Fact]
		public void TheStartedGamePlaysTheMapMusicThroughItsAudioManager()
		{
			// GameStartup's AudioManager, and GameAudioScript on the start-up prefabs, which starts the map's music.
			UserGame.StartOnTheMap();

			Assert.IsType<AudioManager>(GameSystems.Get<IAudioManager>());
			Assert.Equal("mu_map", AudioController.GetCurrentMusic().audioID);
			Assert.True(AudioController.GetAudioMusicVolume() > 0f);	// the phone granted the audio focus
		}

		[Fact]
		public void PiecesLandingAfterAMatchPlayTheDropSound()
		{
			using PuzzleBoard board = PuzzleBoard.Start();
			int nPlayed = AudioController.StandInPlayHistory.Count;

			board.PlayAMatch();

			Assert.Contains(AudioController.StandInPlayHistory.Skip(nPlayed), a => a.audioID == "sfx_puzzle_piece_drop");
		}
	}
}
