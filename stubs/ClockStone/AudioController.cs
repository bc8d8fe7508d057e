// Stand-in for ClockStone Audio Toolkit's AudioController (plain: plays nothing). It keeps what is playing and at what
// volume: the current music (which loops until stopped or replaced), its paused state, the SFX and music volumes, and a
// history of every play request. Every audio id names a blank placeholder item, so a one-shot sound ends at once.
using System.Collections.Generic;

public class AudioController : SingletonMonoBehaviour<AudioController>
{
	public float musicCrossFadeTime;

	private static readonly object s_Lock = new object();
	private static readonly List<AudioObject> s_History = new List<AudioObject>();
	private static readonly Dictionary<string, AudioItem> s_Items = new Dictionary<string, AudioItem>();
	private static AudioObject s_CurrentMusic;
	private static float s_SFXVolume = 1f;
	private static float s_MusicVolume = 1f;

	#region Stand-in controls (not ClockStone's API; for tests)

	// Every AudioObject that a play call returned, in order (music and sound effects).
	public static List<AudioObject> StandInPlayHistory
	{
		get
		{
			lock (s_Lock)
			{
				return new List<AudioObject>(s_History);
			}
		}
	}

	public static void StandInReset()
	{
		lock (s_Lock)
		{
			s_History.Clear();
			s_Items.Clear();
			s_CurrentMusic = null;
			s_SFXVolume = 1f;
			s_MusicVolume = 1f;
		}
	}

	#endregion

	public static AudioObject Play(string audioID)
	{
		return PlaySound(audioID, 1f);
	}

	public static AudioObject PlayAtAbsoluteVolume(string audioID, float volume)
	{
		return PlaySound(audioID, volume);
	}

	public static AudioObject PlayMusic(string audioID, float volume, float delay, float startTime)
	{
		lock (s_Lock)
		{
			if (s_CurrentMusic != null)
			{
				s_CurrentMusic.SetStopped();
			}
			s_CurrentMusic = new AudioObject(audioID, volume, true);
			s_History.Add(s_CurrentMusic);
			return s_CurrentMusic;
		}
	}

	// The blank clip of playingAudio ends at once, so the music that follows it starts now.
	public static AudioObject PlayMusicAfter(string audioID, AudioObject playingAudio, float deltaTime, float volume)
	{
		return PlayMusic(audioID, volume, 0f, 0f);
	}

	public static void Stop(string audioID)
	{
		Stop(audioID, 0f);
	}

	public static void Stop(string audioID, float fadeOutLength)
	{
		lock (s_Lock)
		{
			if (s_CurrentMusic != null && s_CurrentMusic.audioID == audioID)
			{
				s_CurrentMusic.SetStopped();
				s_CurrentMusic = null;
			}
		}
	}

	public static void StopMusic(float fadeOut)
	{
		lock (s_Lock)
		{
			if (s_CurrentMusic != null)
			{
				s_CurrentMusic.SetStopped();
				s_CurrentMusic = null;
			}
		}
	}

	public static void StopAllAndDestroy()
	{
		StopMusic(0f);
	}

	public static void PauseMusic(float fadeOut)
	{
		SetMusicPaused(true);
	}

	public static void UnpauseMusic(float fadeIn)
	{
		SetMusicPaused(false);
	}

	public static void PauseAll(float fadeOut)
	{
		SetMusicPaused(true);
	}

	public static void UnpauseAll(float fadeIn)
	{
		SetMusicPaused(false);
	}

	public static AudioObject[] GetAllAudioObjects()
	{
		lock (s_Lock)
		{
			return s_CurrentMusic == null ? new AudioObject[0] : new AudioObject[] { s_CurrentMusic };
		}
	}

	public static AudioObject GetCurrentMusic()
	{
		lock (s_Lock)
		{
			return s_CurrentMusic;
		}
	}

	public static bool IsPlaying(string audioID)
	{
		lock (s_Lock)
		{
			return s_CurrentMusic != null && s_CurrentMusic.audioID == audioID && s_CurrentMusic.IsPlaying();
		}
	}

	public static AudioItem GetAudioItem(string audioID)
	{
		lock (s_Lock)
		{
			AudioItem item;
			if (!s_Items.TryGetValue(audioID, out item))
			{
				item = new AudioItem(audioID);
				s_Items[audioID] = item;
			}
			return item;
		}
	}

	public static void SetAudioSFXVolume(float volume)
	{
		s_SFXVolume = volume;
	}

	public static float GetAudioSFXVolume()
	{
		return s_SFXVolume;
	}

	public static void SetAudioMusicVolume(float volume)
	{
		s_MusicVolume = volume;
	}

	public static float GetAudioMusicVolume()
	{
		return s_MusicVolume;
	}

	private static AudioObject PlaySound(string audioID, float volume)
	{
		lock (s_Lock)
		{
			AudioObject sound = new AudioObject(audioID, volume, false);
			sound.SetStopped();
			s_History.Add(sound);
			return sound;
		}
	}

	private static void SetMusicPaused(bool paused)
	{
		lock (s_Lock)
		{
			if (s_CurrentMusic != null)
			{
				s_CurrentMusic.SetPaused(paused);
			}
		}
	}
}
