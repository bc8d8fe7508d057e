using System.Collections.Generic;

namespace leash.core.facebook
{
    /// <summary>
    /// Describes a request to deliver an app request to friends as well as non-users.  
    /// Encapsulation of the delivery result, only valid when action is completed.
    /// </summary>
    public struct SendAppRequestResult
    {
        /// <summary>
        /// Success or failed.
        /// </summary>
        public readonly Status Status;

        /// <summary>
        /// A list of user Ids of who received the app request.
        /// </summary>
        public readonly IEnumerable<string> FriendsSentTo;

        /// <summary>
        /// The Facebook manager.
        /// </summary>
        public readonly IFacebookManager Manager;

        /// <summary>
        /// Initializes a new instance of the <see cref="leash.core.facebook.SendAppRequestResult"/> struct.
        /// </summary>
        /// <param name='status'>
        /// Status.
        /// </param>
        /// <param name='friendsSentTo'>
        /// Friends sent to.
        /// </param>
        public SendAppRequestResult(Status status, IEnumerable<string> friendsSentTo, IFacebookManager manager)
        {
            Status = status;
            // The reference is stored, not copied, so later changes to the source collection show
            // through here.
            FriendsSentTo = friendsSentTo;
            Manager = manager;
        }

        /// <summary>
        /// Gets how many friends the app request was sent to.
        /// </summary>
        /// <returns>
        /// The quantity sent.
        /// </returns>
        public int GetQuantitySent()
        {
            // A null sequence, as in a default instance, counts as zero recipients.
            if (FriendsSentTo == null)
            {
                return 0;
            }

            int quantity = 0;
            // Counts by full enumeration, so every call walks the whole sequence and re-runs a
            // lazy one. For example, three ids give 3.
            using (var enumerator = FriendsSentTo.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    quantity++;
                }
            }

            return quantity;
        }
    }
}
