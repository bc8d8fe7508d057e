using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Pathfinding.Serialization.JsonFx;

namespace leash.core.inbox
{
    /// <summary>
    /// This is the JsonFx model for an InboxMessage.  This allows us
    /// to use JsonFx to serialize and deserialize an InboxMessage
    /// </summary>
    public class InboxMessageModel
    {


        /// <summary>
        /// Encapsulates the top level data for the message
        /// </summary>
        public class InboxMessageData
        {
            /// <summary>
            /// Unique id of this message
            /// </summary>
            [JsonName("Id")]
            public long Id;

            /// <summary>
            /// Sender
            /// </summary>
            [JsonName("sender")]
            public MessageUserId sender;

            /// <summary>
            /// Receiver
            /// </summary>
            [JsonName("receiver")]
            public MessageUserId receiver;

            /// <summary>
            /// Expiration type
            /// </summary>
            [JsonName("expirationType")]
            public int expirationType;

            /// <summary>
            /// Expiration date
            /// </summary>
            [JsonName("expirationDate")]
            public long expirationDate;

            /// <summary>
            /// Whether the message has been read
            /// </summary>
            [JsonName("isRead")]
            public bool isRead;

            /// <summary>
            /// To String
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
            public override string ToString()
            {
                // Id leads the output because InboxService caches messages under this key. sender
                // and receiver print through MessageUserId.ToString, and a null one prints as
                // empty text. expirationDate is the raw long as received, with no date conversion.
                return string.Format("id={0} sender={1} receiver={2} expirationType={3} expirationDate={4} isRead={5}",                                         
                                            Id, sender, receiver, expirationType, expirationDate, isRead);
            }
        }

        /// <summary>
        /// This encapsultes the game data for the InboxMessage
        /// </summary>
        public class GameData
        {
            /// <summary>
            /// type of message
            /// </summary>
            [JsonName("type")]
            public int type;

            /// <summary>
            /// iconUrl to connect
            /// </summary>
            [JsonName("iconURL")]
            public string iconURL;

            /// <summary>
            /// HAL for the title
            /// </summary>
            [JsonName("titleHAL")]
            public string titleHAL;

            /// <summary>
            /// HAL for the button
            /// </summary>
            [JsonName("buttonHAL")]
            public string buttonHAL;

            /// <summary>
            /// List of actions
            /// </summary>
            [JsonName("actions")]
            public List<InboxMessageActionModel> actions;

            /// <summary>
            /// additional data
            /// </summary>
            [JsonName("data")]
            public string data;

            /// <summary>
            /// String representation of this object
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
            public override string ToString()
            {
                // actions is a List, so string.Format prints the list's type name rather than its
                // items; use InboxMessageActionModel.ToString per item to see them. A null list or
                // null strings print as empty text.
                return string.Format("type={0} iconURL={1} titleHAL={2} buttonHAL={3} actions={4} data={5}",
                                         type, iconURL, titleHAL, buttonHAL, actions, data);
            }
        }

        /// <summary>
        /// Model containing the inbox data
        /// </summary>
        [JsonName("inboxData")]
        public InboxMessageData inboxData;

        /// <summary>
        /// Model containing the gameData
        /// </summary>
        [JsonName("gameData")]
        public GameData gameData;


        /// <summary>
        /// String representation of this message
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public override string ToString()
        {
            // Nests the InboxMessageData and GameData output, which in turn nests two
            // MessageUserId outputs, so one line can get long. If either part is null, its slot is
            // empty rather than an error.
            return string.Format("inboxData={0} gameData={1}", inboxData, gameData);
        }

    }
}
