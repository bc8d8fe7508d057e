using leash.core.subsystems;

namespace Assets.Pets.Scripts
{
    /// <summary>
    /// The game's audio subsystem (AudioManager): sound effects, music and voice, their volumes, ducking and pause.
    /// </summary>
    public interface IAudioManager : ISubsystem
    {
        AudioObject PlaySFX(string assetName, SFXFlags flags = SFXFlags.None);

        AudioObject PlaySFXWithPitchChange(string assetName, float pitch);

        void ResetMatchIndex();

        AudioObject PlayMusic(string assetName, float volume, float delay, float startTime);

        AudioObject PlayMusic(string assetName);

        void StopSFX(string assetName, float fadeOutLength = 0f);

        void StopAllSFX();

        void StopMusic(float fadeout = 0);

        void StopAllAndDestroy();

        void SetPauseState(bool pause, float fadeLength = 0f);

        void PlayLocalizedAudio(string assetName);

        void PlayLocalizedAudio(string assetName, string characterName);

        void SetVolumeForMusic(float volume);

        void SetVolumeForSFX(float volume);

        float GetVolumeForMusic();

        float GetVolumeForSFX();

        float GetSystemVolume();

        bool IsPlaying(string assetName);

        void MuteMusicVolume();

        void RestoreMusicVolume();

        void DuckMusic();
    }
}
