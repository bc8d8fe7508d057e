/*
 * Carries the data for one in-game feedback display and plays its sound when it is constructed.
 * Built from a CascadeFeedback, it copies the image and audio name, picks one message at random
 * and keeps the tier. Built from a type alone, as for LevelWin, it leaves those empty and reports
 * tier None. Only NiceMove plays a sound, through the audio subsystem.
 */
using Assets.Pets.Scripts;
using UnityEngine;
using leash.core.subsystems;

namespace leash.game.cascadefeedback
{
    public class InGameFeedbackEvent : ZGameEvent
    {
        public enum FeedbackType
        {
            NiceMove = 0,
            LevelWin,
            BonusMoves
        }

        #region Member data

        public Sprite NiceMoveMessageImage { get; private set; }
        public string AudioFeedback { get; private set; }
        public string NiceMoveMessageText { get; private set; }
        public FeedbackType FeedbackDisplayType { get; private set; }
        public CascadeFeedbackController.FeedbackType PuzzleFeedbackType { get; private set; }

        #endregion

        #region Constructors

        public InGameFeedbackEvent(CascadeFeedback cascadeFeedbackData, FeedbackType feedbackType)
        {
            NiceMoveMessageImage = cascadeFeedbackData.feedbackMessageImage;
            if (cascadeFeedbackData.feedbackMessageTextList.Count > 0)
            {
                // The integer Range excludes the upper bound, so with 3 messages the index is 0, 1
                // or 2.
                int randomTextIndex = UnityEngine.Random.Range(0, cascadeFeedbackData.feedbackMessageTextList.Count);
                NiceMoveMessageText = cascadeFeedbackData.feedbackMessageTextList[randomTextIndex];
            }
            else
            {
                NiceMoveMessageText = string.Empty;
            }
            AudioFeedback = cascadeFeedbackData.feedbackAudio;
            FeedbackDisplayType = feedbackType;
            PuzzleFeedbackType = cascadeFeedbackData.FeedbackType;

            // The sound plays when the event is created, before any listener receives it.
            PlayAudio(feedbackType);
        }

        /// <summary>
        /// Image, message text and audio name stay null.
        /// </summary>
        public InGameFeedbackEvent(FeedbackType feedbackType)
        {
            FeedbackDisplayType = feedbackType;
            PuzzleFeedbackType = CascadeFeedbackController.FeedbackType.None;
            
            PlayAudio(feedbackType);
        }

        #endregion

        private void PlayAudio(FeedbackType feedbackType)
        {
            // LevelWin and BonusMoves match no case and play no sound.
            switch (feedbackType)
            {
                case FeedbackType.NiceMove:
                    {
                        var sfxSystem = SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>();
                        sfxSystem.PlaySFX("sfx_positive_feedback");
                    }
                    break;
            }
        }
    }
}
