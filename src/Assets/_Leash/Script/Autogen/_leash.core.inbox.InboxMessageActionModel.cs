using System.Diagnostics.CodeAnalysis;
using Pathfinding.Serialization.JsonFx;

namespace leash.core.inbox
{

    /// <summary>
    /// JsonFx model for an action from the inbox message server
    /// </summary>
    public class InboxMessageActionModel
    {

        /// <summary>
        /// Action type.  This is a generic int as it is valid for each action to
        /// have different values to work with the game and its log
        /// </summary>
        [JsonName("type")]
        public int type;

        /// <summary>
        /// Index for this action
        /// </summary>
        [JsonName("index")]
        public int index;

        /// <summary>
        /// Value to use if the action doesn't have a number
        /// </summary>
        [JsonName("value")]
        public int value;

        /// <summary>
        /// string to use for the action
        /// </summary>
        [JsonName("string")]
        public string actionString;

        /// <summary>
        /// Image url
        /// </summary>
        [JsonName("iconURL")]
        public string iconURL;

        /// <summary>
        /// Action at time of acceptance
        /// </summary>
        [JsonName("actionHAL")]
        public string actionHAL;

        /// <summary>
        /// String representation of this object
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public override string ToString()
        {
            // Logs only type, index, value and actionString, leaving out iconURL and actionHAL.
            // The type field is printed under the label m_ActionType, so a log search for "type="
            // will not find it. A null actionString prints as empty text.
            return string.Format("m_ActionType={0} index={1} value={2} string={3}", type, index, value, actionString);
        }
    }
}
