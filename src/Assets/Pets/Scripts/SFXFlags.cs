using System;

namespace Assets.Pets.Scripts
{
    /// <summary>
    /// How IAudioManager.PlaySFX plays a sound effect.
    /// </summary>
    [Flags]
    public enum SFXFlags
    {
        None = 0,
        // At the music's volume rather than the SFX volume (stings that stand in for music).
        PlayAtMusicVolume = 1 << 0,
        // The music pauses while the sound plays and comes back after it.
        SilenceMusicWhilePlaying = 1 << 1
    }
}
