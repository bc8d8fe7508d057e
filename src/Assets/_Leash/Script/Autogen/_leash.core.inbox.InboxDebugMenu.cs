/*
 * Adds Inbox entries to the debug menu. Two entries are read-only labels showing the cached
 * message count and the current user id. The other two send a test message to the signed-in user,
 * or request that user's messages and rebuild the labels. The message cache is only written inside
 * the request's response callback, so rebuilt labels may show the count from before that response.
 */
using System;
using leash.core.time;

namespace leash.core.inbox
{
    /// <summary>
    /// A class to add debug menu action for Inbox service
    /// </summary>
    public static class InboxDebugMenu
    {
        /// <summary>
        /// Initialize the debug menu
        /// </summary>
        public static void InitInboxDebug()
        {
            // At startup the UserId label always reads Null, whether or not the user is
            // authenticated.
            DebugMenu.AddAction("Inbox/MessageCount=" + Singleton<InboxService>.Instance.MessagesCache.Count, DebugDoNothing);
            DebugMenu.AddAction("Inbox/UserId=Null", DebugDoNothing);
            DebugMenu.AddAction("Inbox/SendMessageToSelf", DebugSendMessage);
            DebugMenu.AddAction("Inbox/Update Messages", DebugCountMessages);
        }


        private static void DebugCountMessages(int dummy)
        {
            // The labels embed their values in their names, so old ones are removed by prefix
            // before new ones are added.
            DebugMenu.RemoveStartsWith("Inbox/MessageCount");
            DebugMenu.RemoveStartsWith("Inbox/UserId");

            RetrieveMessages();

            UpdateLabels();
        }

        private static void UpdateLabels()
        {
            DebugMenu.AddAction("Inbox/MessageCount=" + Singleton<InboxService>.Instance.MessagesCache.Count, DebugDoNothing);

            if (Authentication.IsAuthenticated)
            {
                DebugMenu.AddAction("Inbox/UserId=" + Authentication.Session.UserID, DebugDoNothing);
            }
            else
            {
                DebugMenu.AddAction("Inbox/UserId=Null", DebugDoNothing);
            }
        }

        private static void DebugDoNothing(int dummy) { }

        private static void DebugSendMessage(int dummy)
        {
            MessageUserId user = new MessageUserId();
            user.gameType = 1000;
            user.socialNetworkType = 1;
            // Sender and receiver both carry the session's user id, so the message goes to the
            // same user; Authentication.Session must be non-null.
            user.socialNetworkId = Authentication.Session.UserID;

            MessageUserId receiver = new MessageUserId();
            receiver.gameType = 1000;
            receiver.socialNetworkType = 1;
            receiver.socialNetworkId = Authentication.Session.UserID;

            CreateMessageRequest message = new CreateMessageRequest();
            message.Template = "MissionRequestHelp";
            message.Sender = user;
            message.Receiver = receiver;
            message.GameData = "test";
            // The expiration is milliseconds since DateTime.MinValue plus 360000 ms, which is six
            // minutes.
            message.ExpirationDate = Convert.ToInt64((AppTime.Now - DateTime.MinValue).TotalMilliseconds) + 360000L;

            Singleton<InboxService>.Instance.CreateMessage(message);
        }

        private static void RetrieveMessages()
        {
            // Only the generic account (type 1) is queried here, unlike RetrieveUserAccounts,
            // which also adds social identities.
            System.Collections.Generic.List<MessageUserId> userList = new System.Collections.Generic.List<MessageUserId>();
            MessageUserId user = new MessageUserId();
            user.gameType = 1000;
            user.socialNetworkType = 1;
            user.socialNetworkId = Authentication.Session.UserID;
            userList.Add(user);

            GetMessagesRequest request = new GetMessagesRequest();
            request.Receivers = userList;


            Singleton<InboxService>.Instance.RetrieveMessages(request);
        }

    }
}
