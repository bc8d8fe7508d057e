using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

namespace leash.core.inbox
{
    /// <summary>
    /// JsonFx model for getting a message from the inbox server
    /// </summary>
    public class InboxMessagesSerializedData
    {
        /// <summary>
        /// Hash for the messages
        /// </summary>
        [JsonName("hash")]
        public string hash;

        /// <summary>
        /// Status of the request
        /// </summary>
        [JsonName("status")]
        public string status;

        /// <summary>
        /// List of messages for the user
        /// </summary>
        [JsonName("messages")]
        public List<InboxMessageModel> messages;
    }
}
