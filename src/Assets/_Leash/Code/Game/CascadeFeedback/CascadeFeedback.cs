using System.Collections.Generic;
using UnityEngine;

namespace leash.game.cascadefeedback
{
    /// <summary>
    /// Being a struct, copies share feedbackMessageTextList, so editing the list through one copy
    /// changes all.
    /// </summary>
    [System.Serializable]
    public struct CascadeFeedback
    {
        // Art for the feedback message
        public Sprite                               feedbackMessageImage;

        // The first string is the annotation in the font, Second string is the message
        public List<string>                         feedbackMessageTextList;

        // Audio id for named sound
        public string                               feedbackAudio;

        // FeedbackType identifier for category and prefabs
        public CascadeFeedbackController.FeedbackType FeedbackType;
    }
}
