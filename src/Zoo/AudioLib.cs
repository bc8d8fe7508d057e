using System.Collections;
using Assets.Pets.Scripts;
using leash.core.subsystems;
using UnityEngine;

/// <summary>
/// Plays the board's sound effects through the game's IAudioManager.
/// </summary>
public class AudioLib
{
	/// <summary>
	/// Plays a sound effect after fDelay seconds (at once when 0); fVolume 0 or a muted SFX volume plays it virtualized.
	/// </summary>
	public AudioTaskHandle PlaySFX(string sfxId, float fVolume, float fDelay, bool bOneShot)
	{
		IAudioManager audioManager = SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>();
		bool bVirtualized = audioManager == null || fVolume <= 0f || audioManager.GetVolumeForSFX() <= 0f;
		if (!bVirtualized)
		{
			if (fDelay > 0f)
			{
				Puzzle.get.StartCoroutine(crPlayDelayed(audioManager, sfxId, fDelay));
			}
			else
			{
				audioManager.PlaySFX(sfxId, SFXFlags.None);
			}
		}
		return new AudioTaskHandle(sfxId, bVirtualized);
	}

	public bool IsVirtualized(AudioTaskHandle handle)
	{
		return handle == null || handle.virtualized;
	}

	/// <summary>
	/// Plays a sound effect that goes with a presentation of fDuration seconds; waits that long when bWait and heard.
	/// </summary>
	public IEnumerator PlaySFXMovie(string sfxId, float fDuration, bool bWait)
	{
		AudioTaskHandle handle = PlaySFX(sfxId, 1f, 0f, true);
		if (bWait && !IsVirtualized(handle) && fDuration > 0f)
		{
			yield return new WaitForSeconds(fDuration);
		}
	}

	private IEnumerator crPlayDelayed(IAudioManager audioManager, string sfxId, float fDelay)
	{
		yield return new WaitForSeconds(fDelay);
		audioManager.PlaySFX(sfxId, SFXFlags.None);
	}
}
