using System.Diagnostics.CodeAnalysis;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

namespace leash.core.inbox
{

    /// <summary>
    /// This is the JsonFx model for the MessageUserId.  This is passed
    /// as the receiver from the server.
    /// </summary>
    public class MessageUserId
    {
        /// <summary>
        /// Field initializers run with this constructor, so every new or deserialized id has
        /// gameType 1000, the value of InboxService.kPetsGameType, unless it is set otherwise.
        /// </summary>
        public MessageUserId()
        {
        }

        /// <summary>
        /// Type of social network that the IDs accounts come from
        /// </summary>
        [JsonName("socialNetworkType")]
        public int socialNetworkType;

        /// <summary>
        /// Social netowrk user id
        /// </summary>
        [JsonName("socialNetworkId")]
        public string socialNetworkId;

        /// <summary>
        /// Display name
        /// </summary>
        [JsonName("displayName")]
        public string displayName;

        /// <summary>
        /// Should be level of the user
        /// </summary>
        [JsonName("displayLevel")]
        public int displayLevel;

        /// <summary>
        /// A reference to the type of game.  Should be Pets
        /// </summary>
        [JsonName("gameType")]
        public int gameType = 1000;

        /// <summary>
        /// Url to connect to get the profile image
        /// </summary>
        [JsonName("imageUrl")]
        public string imageUrl { get; set; }

        /// <summary>
        /// Profile image
        /// </summary>
        [JsonName("image")]
        public Texture2D image { get; set; }

        /// <summary>
        /// String representation of this variable
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public override string ToString()
        {
            // image prints through its object ToString, not its pixel data. Null strings print as
            // empty text, and displayLevel stays 0 unless someone sets it, as GetSenderId does.
            return string.Format("gameType={0} socialNetworkType={1} socialNetworkId={2}" +
                                     " displayName={3} displayLevel={4} imageUrl={5} image={6}",
                                            gameType, socialNetworkType, socialNetworkId,
                                            displayName, displayLevel, imageUrl, image);
        }
    }
}
