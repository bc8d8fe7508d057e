/*
 * Wraps the static AudioController calls as a subsystem that plays and stops sound effects, music
 * and language-prefixed voice lines. Music volume is the product of two levels. The user level
 * comes from saved preferences on UserLoaded or from SetVolumeForMusic, which also requests or
 * abandons audio focus. The system level is 1, 0.5 while ducked, or 0 while muted, and every
 * change goes through UpdateMusicVolume. The last PlayMusic arguments are kept so
 * RestoreMusicVolume can restart the track, and Mecanim state events are routed to the same play
 * and stop methods.
 */
using System;
using System.Collections;
using UnityEngine;
using leash.game.state;
using leash.game.localization;
using leash.core.subsystems;

namespace Assets.Pets.Scripts
{
    /// <summary>
    /// Not a MonoBehaviour, so its coroutines (music restore and ducking) are started and stopped
    /// on the AudioController singleton instance.
    /// </summary>
    public class AudioManager : IAudioManager, ISubsystem
    {
        /// <summary>
        /// Seconds a duck or unduck ramp takes; the level moves by 0.5 over this span, so 0.125 s
        /// into a duck from 1 the system level is 0.75.
        /// </summary>
        private const float k_DuckTime = 0.25f;

        private string m_LanguagePrefix;
        /// <summary>
        /// System multiplier on music: 1 normally, 0.5 when fully ducked, 0 when muted because
        /// audio focus was denied.
        /// </summary>
        private float m_SystemMusicVolume = 1;
        /// <summary>
        /// User multiplier; it starts at 0, so music is silent until SetVolumeForMusic runs, for
        /// example from OnLoadDetected.
        /// </summary>
        private float m_UserMusicVolume;
        /// <summary>
        /// True from DuckMusic until an unduck ramp finishes or MuteMusicVolume clears it; it makes
        /// RestoreMusicVolume ramp back up instead of jumping to 1.
        /// </summary>
        private bool m_IsDucking;
        /// <summary>
        /// Handle of the running cr_Duck, kept so a mute or restore can stop it before changing the
        /// system level.
        /// </summary>
        private Coroutine m_DuckingCoroutine;
        /// <summary>
        /// Arguments of the last PlayMusic call, replayed by RestoreMusicVolume; the asset name is
        /// null until music has been played once.
        /// </summary>
        private MusicParameters m_CurrentMusicParameters = new MusicParameters(null, 0, 0, 0);
        /// <summary>
        /// Set by StopMusic and cleared by PlayMusic, so RestoreMusicVolume does not restart music
        /// that was stopped on purpose.
        /// </summary>
        private bool m_MusicStopped;

        private ZEventBank m_EventBank;

        private leash.core.logging.LogEmitter m_LogEmitter;

        #region ISubsystem implimentation
        /// <summary>
        /// Reads localization from the global GameSystems container, not from the passed container.
        /// When it is missing, no logger, listeners or prefix are created and Failure is yielded.
        /// </summary>
        public System.Collections.IEnumerator Initialize(leash.core.subsystems.SubsystemContainer container)
        {
            leash.game.localization.IPetsLocalization localization = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.localization.IPetsLocalization>();
            if (localization != null)
            {
                m_LogEmitter = new leash.core.logging.LogEmitter(leash.core.logging.LogGroups.Audio, "AudioManager");
                m_EventBank = new ZEventBank(
                    ZEventBank.Listener<MecanimTracker.MecanimStateEvent>(OnMecanimStateEvent),
                    ZEventBank.Listener<UserLoaded>(OnLoadDetected)
                );

                // Fixed once here; PlayLocalizedAudio puts it in front of every voice asset name.
                m_LanguagePrefix = localization.CurrentLanguageCode + "_";
                yield return InitializeResult.Success;
            }
            yield return InitializeResult.Failure;
        }

        public System.Type[] GetDependencies()
        {
            return new System.Type[] { typeof(leash.game.localization.IPetsLocalization) };
        }

        public void Shutdown()
        {
            // Guarded because the bank exists only when Initialize found localization.
            if (m_EventBank != null)
            {
                m_EventBank.RemoveAll();
            }
        }
        #endregion

        /// <summary>
        /// Plays an SFX at a specific volume.
        /// </summary>
        public AudioObject PlaySFXAtVolume(string assetName, float volume)
        {
            return AudioController.PlayAtAbsoluteVolume(assetName, volume);
        }

        /// <summary>
        /// Play an SFX 
        /// </summary>
        public AudioObject PlaySFX(string assetName, SFXFlags flags = SFXFlags.None)
        {
            AudioObject result = null;
            // PlayAtMusicVolume is tested first, so when both flags are set the music is not
            // silenced.
            if ((flags & SFXFlags.PlayAtMusicVolume) == SFXFlags.PlayAtMusicVolume)
            {
                // Uses the user music level as the volume, so with music turned off (level 0)
                // these effects are silent too.
                result = PlaySFXAtVolume(assetName, GetVolumeForMusic());
            }
            else if ((flags & SFXFlags.SilenceMusicWhilePlaying) == SFXFlags.SilenceMusicWhilePlaying)
            {
                result = AudioController.Play(assetName);
                if (result != null)
                {
                    // Music pauses at once and resumes with a 0.15 s fade after three quarters of
                    // the clip: a 2 s clip brings the music back at 1.5 s.
                    AudioController.PauseMusic(0);
                    SingletonMonoBehaviour<AudioController>.Instance.StartCoroutine(RestoreMusic(result.clipLength * 0.75f));
                }
            }
            else
            {
                result = AudioController.Play(assetName);
            }
            return result;
        }

        public AudioObject PlaySFXWithPitchChange(string assetName, float pitch)
        {
            AudioObject result = AudioController.Play(assetName);
            if (result != null)
            {
                result.pitch = pitch;
            }
            else
            {
                // A missing asset is only logged, and the caller gets null.
                m_LogEmitter.Warning("PlaySFXWithPitchChange", "Audio Asset '{0}' not found.", assetName);
            }
            return result;
        }

        private IEnumerator RestoreMusic(float time)
        {
            yield return new WaitForSeconds(time);
            AudioController.UnpauseMusic(0.15f);
        }

        /// <summary>
        /// Play an SFX from an animation
        /// </summary>
        public AudioObject PlaySFXFromAnimation(string assetName)
        {
            return AudioController.Play(assetName);
        }

        public void ResetMatchIndex()
        {
            // Skips the reset when no AudioController instance exists. CascadeFeedbackController
            // calls this after every completed move to set the sfx_match item's last choice back
            // to -1.
            if (SingletonMonoBehaviour<AudioController>.DoesInstanceExist())
            {
                AudioItem item = AudioController.GetAudioItem("sfx_match");
                item._lastChosen = -1;
            }
        }

        /// <summary>
        /// Play music.
        /// </summary>
        public AudioObject PlayMusic(string assetName, float volume, float delay, float startTime)
        {
            // Recording the call and clearing the stopped flag lets RestoreMusicVolume bring this
            // track back after a mute.
            m_MusicStopped = false;
            m_CurrentMusicParameters = new MusicParameters(assetName, volume, delay, startTime);
            return AudioController.PlayMusic(assetName, volume, delay, startTime);
        }

        /// <summary>
        /// Play music.
        /// </summary>
        public AudioObject PlayMusic(string assetName)
        {
            return PlayMusic(assetName, 1.0f, 0, 0);
        }

        public void StopSFX(string assetName, float fadeOutLength = 0f)
        {
            AudioController.Stop(assetName, fadeOutLength);
        }

        public void StopAllSFX()
        {
            AudioObject[] objects = AudioController.GetAllAudioObjects();
            if (objects != null)
            {
                for (int i = 0; i < objects.Length; i++)
                {
                    // The current music is also an audio object, so it is skipped to keep music
                    // playing.
                    if (objects[i] != null && objects[i] != AudioController.GetCurrentMusic())
                    {
                        AudioController.Stop(objects[i].audioID);
                    }
                }
            }
        }

        public void StopMusic(float fadeout = 0)
        {
            m_MusicStopped = true;
            AudioController.StopMusic(fadeout);
        }

        public void StopAllAndDestroy()
        {
            AudioController.StopAllAndDestroy();
        }

        public void SetPauseState(bool pause, float fadeLength = 0f)
        {
            if (pause)
            {
                AudioController.PauseAll(fadeLength);
            }
            else
            {
                AudioController.UnpauseAll(fadeLength);
            }
        }

        public void PlayLocalizedAudio(string assetName)
        {
            // Example: with language code "en", asset "vo_hi" plays "en_vo_hi".
            AudioController.Play(m_LanguagePrefix + assetName);
        }

        public void PlayLocalizedAudio(string assetName, string characterName)
        {
            // The placeholder is replaced before lowercasing, so "VO_[Character]_Hi" with "Chloe"
            // becomes "vo_chloe_hi". The language prefix is added afterwards and is not
            // lowercased.
            assetName = assetName.Replace("[Character]", characterName);
            PlayLocalizedAudio(assetName.ToLower());
        }

        /// <summary>
        /// Sets the user music volume.
        /// </summary>
        public void SetVolumeForMusic(float volume)
        {
            // Audio focus changes only when the level crosses zero. Going from nonzero to 0
            // abandons focus. Going from 0 to nonzero requests focus, then restores or mutes the
            // system level depending on the answer. Any other change just reapplies the product.
            // If focus is denied, the new user level is kept but the output is still 0 because the
            // system level is 0.
            float oldUserMusicVolume = m_UserMusicVolume;
            m_UserMusicVolume = volume;

            if (Mathf.Approximately(volume, 0) && oldUserMusicVolume > Mathf.Epsilon)
            {
                m_LogEmitter.Info("SetVolumeForMusic", "Abandoning audio focus because new user music volume is 0");
                RenrobexPlugin.Instance.AbandonAudioFocus();

                UpdateMusicVolume();
            }
            else if (Mathf.Approximately(oldUserMusicVolume, 0) && volume > Mathf.Epsilon)
            {
                m_LogEmitter.Info("SetVolumeForMusic", "Requesting audio focus because new user music volume changed from 0");
                if (RenrobexPlugin.Instance.RequestAudioFocus())
                {
                    m_LogEmitter.Info("SetVolumeForMusic", "Audio focus request granted, restoring system volume");
                    RestoreMusicVolume();
                }
                else
                {
                    m_LogEmitter.Info("SetVolumeForMusic", "Audio focus request denied, muting system volume");
                    MuteMusicVolume();
                }
            }
            else
            {
                UpdateMusicVolume();
            }
        }

        public void SetVolumeForSFX(float volume)
        {
            AudioController.SetAudioSFXVolume(volume);
        }

        public float GetVolumeForMusic()
        {
            return m_UserMusicVolume;
        }

        public float GetVolumeForSFX()
        {
            return AudioController.GetAudioSFXVolume();
        }

        public float GetSystemVolume()
        {
            return m_SystemMusicVolume;
        }

        public bool IsPlaying(string assetName)
        {
            return AudioController.IsPlaying(assetName);
        }

        public AudioObject GetCurrentMusic()
        {
            return AudioController.GetCurrentMusic();
        }

        public void MuteMusicVolume()
        {
            m_LogEmitter.Info("MuteMusicVolume", "Muting system music volume");
            if (m_DuckingCoroutine != null)
            {
                SingletonMonoBehaviour<AudioController>.Instance.StopCoroutine(m_DuckingCoroutine);
                m_DuckingCoroutine = null;
            }
            m_IsDucking = false;
            m_SystemMusicVolume = 0;

            ZEventSystem.Raise(new AudioFocusEvent(false));

            UpdateMusicVolume();
        }

        public void RestoreMusicVolume()
        {
            m_LogEmitter.Info("RestoreMusicVolume", "Restoring system music volume");
            // Evaluated before any volume changes: music restarts only if StopMusic did not stop
            // it and the output volume is still effectively 0.
            bool shouldRestartMusic = !m_MusicStopped && AudioController.GetAudioMusicVolume() < Mathf.Epsilon;

            // While ducked, an unduck ramp replaces any running ramp and ends at level 1 with
            // ducking cleared; this branch raises no AudioFocusEvent.
            if (m_IsDucking)
            {
                if (m_DuckingCoroutine != null)
                {
                    SingletonMonoBehaviour<AudioController>.Instance.StopCoroutine(m_DuckingCoroutine);
                }
                m_DuckingCoroutine = SingletonMonoBehaviour<AudioController>.Instance.StartCoroutine(cr_Duck(1));
            }
            else
            {
                m_SystemMusicVolume = 1;

                ZEventSystem.Raise(new AudioFocusEvent(true));

                UpdateMusicVolume();
            }

            if (shouldRestartMusic)
            {
                // Replays the stored arguments directly through AudioController, so the stored
                // record is left as it was.
                AudioController.PlayMusic(m_CurrentMusicParameters.AssetName, m_CurrentMusicParameters.Volume, m_CurrentMusicParameters.Delay, m_CurrentMusicParameters.StartTime);
            }
        }

        public void DuckMusic()
        {
            m_LogEmitter.Info("DuckMusic", "Ducking system music volume");
            // A second duck while already ducked is ignored rather than starting another ramp.
            if (m_IsDucking)
            {
                return;
            }

            m_IsDucking = true;
            m_DuckingCoroutine = SingletonMonoBehaviour<AudioController>.Instance.StartCoroutine(cr_Duck(-1));
        }

        /// <summary>
        /// Handler for MecanimStateEvents - plays or stops the audio the event asks for.
        /// </summary>
        public void OnMecanimStateEvent(MecanimTracker.MecanimStateEvent e)
        {
            #region SFX Actions
            // Each event carries its asset name or parameter in m_StateParams; event kinds not
            // listed here are ignored.
            switch (e.m_StateEvent)
            {
                case MecanimTracker.StateEvents.PlaySFX:
                    PlaySFX(e.m_StateParams);
                    break;
                case MecanimTracker.StateEvents.StopAudioSFX:
                    StopSFX(e.m_StateParams, 0);
                    break;
                case MecanimTracker.StateEvents.PlaySFXAsMusic:
                    PlaySFX(e.m_StateParams, SFXFlags.PlayAtMusicVolume);
                    break;
            #endregion
            #region Music Actions
                case MecanimTracker.StateEvents.StopAudioMusic:
                    //Check for a float that is a speicial fade length when stopping music in StateParams
                    if (String.IsNullOrEmpty(e.m_StateParams))
                    {
                        StopMusic(0);
                    }
                    else
                    {
                        float fadeOutLength = 0;
                        // TryParse uses the current culture and leaves 0 when the text is not a
                        // number, which stops the music immediately.
                        float.TryParse(e.m_StateParams, out fadeOutLength);
                        StopMusic(fadeOutLength);
                    }
                    break;

                case MecanimTracker.StateEvents.PlayMusic:
                    PlayMusic(e.m_StateParams);
                    break;

                case MecanimTracker.StateEvents.ChangeMusicState:
                    ChangeMusicState(e.m_StateParams);
                    break;
            #endregion
            #region VO Actions
                case MecanimTracker.StateEvents.PlayVOSFX:
                    PlayLocalizedAudio(e.m_StateParams);
                    break;
            #endregion
            }
        }

        public void OnLoadDetected(UserLoaded e)
        {
            // load audio settings
            bool prefMusic = ZUserKeys.GetBool("EnableMusic",true);
            bool prefSFX = ZUserKeys.GetBool("EnableSfx",true);

            // Missing keys default to enabled. The 1 or 0 music level goes through
            // SetVolumeForMusic, so audio focus follows the setting.
            SetVolumeForMusic(prefMusic ? 1.0f : 0.0f);
            SetVolumeForSFX(prefSFX ? 1.0f : 0.0f);
        }

        private void ChangeMusicState(string paramData)
        {
            // Expects "first,second": the first item plays as music at once and the second is
            // queued after it. Entries past two are ignored. An empty string splits into a single
            // entry and is logged as an error.
            string[] assetStrings = paramData.Split(',');

            if (assetStrings.Length >= 2)
            {
                AudioItem oldMusicItem = AudioController.GetAudioItem(assetStrings[0]);

                // If the first item or its first sub-item clip is missing, nothing plays and
                // nothing is logged.
                if (oldMusicItem != null && oldMusicItem.subItems[0] != null && oldMusicItem.subItems[0].Clip != null)
                {

                    // Crossfade time is set to zero around StopMusic so the old music cuts off at
                    // once, then restored for later music changes.
                    float temp = SingletonMonoBehaviour<AudioController>.Instance.musicCrossFadeTime;
                    SingletonMonoBehaviour<AudioController>.Instance.musicCrossFadeTime = 0;

                    StopMusic();

                    SingletonMonoBehaviour<AudioController>.Instance.musicCrossFadeTime = temp;

                    // PlayMusic(first) runs as an argument before PlayMusicAfter, so it also
                    // becomes the track to restore. The queued follow-up plays at the user music
                    // level.
                    AudioController.PlayMusicAfter(assetStrings[1], PlayMusic(assetStrings[0]), 0, GetVolumeForMusic());
                }
            }
            else
            {
                m_LogEmitter.Error("ChangeMusicState", "Expected two assetStrings but received {0}", assetStrings.Length.ToString());
            }
        }

        /// <summary>
        /// Ramps the system level by 0.5 over k_DuckTime and clamps it to 0.5..1 each frame:
        /// direction -1 ducks, +1 unducks. Example: unducking from 0.5, at 0.2 s the level is 0.5 +
        /// 0.5 × 0.8 = 0.9. The final level is then set exactly, not left at the last frame's
        /// value.
        /// </summary>
        private IEnumerator cr_Duck(float direction)
        {
            float time = 0;
            float startVolume = m_SystemMusicVolume;

            while (Mathf.Min(time, k_DuckTime) < k_DuckTime - Mathf.Epsilon)
            {
                float syslevel = startVolume + (0.5f * (time / k_DuckTime) * direction);
                m_SystemMusicVolume = Mathf.Clamp(syslevel, 0.5f, 1);

                UpdateMusicVolume();

                time += Time.deltaTime;

                yield return null;
            }
            // Only an unduck clears the flag; a finished duck leaves it set, so the end level is
            // 0.5 after a duck and 1 after an unduck.
            if (direction > 0)
            {
                m_IsDucking = false;
            }
            m_SystemMusicVolume = m_IsDucking ? 0.5f : 1;
            UpdateMusicVolume();
            // Cleared so later mute or restore calls find no running ramp to stop.
            m_DuckingCoroutine = null;
        }

        private void UpdateMusicVolume()
        {
            // User 1 with system 0.5 plays at 0.5; either level at 0 silences music.
            AudioController.SetAudioMusicVolume(m_UserMusicVolume * m_SystemMusicVolume);
        }

        /// <summary>
        /// Snapshot of one PlayMusic call; the readonly fields keep it unchanged until the next
        /// call replaces it.
        /// </summary>
        private struct MusicParameters
        {
            public MusicParameters(string assetName, float volume, float delay, float startTime)
            {
                AssetName = assetName;
                Volume = volume;
                Delay = delay;
                StartTime = startTime;
            }

            public readonly string AssetName;
            public readonly float Volume;
            public readonly float Delay;
            public readonly float StartTime;
        }
    }
}
