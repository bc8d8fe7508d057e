using System;
using System.Collections.Generic;
using leash.core.logging;
using leash.core.subsystems;
using leash.core.time;
using leash.game.progress;

namespace leash.core.inbox
{
	/// <summary>
	/// This is a singleton to encapsulate the service that gets inbox messages from our UnityJavaServer
	/// </summary>
	public class InboxService : Singleton<InboxService>
	{
		#region Public Fields
		/// <summary>
		/// Id for the kPets Game
		/// </summary>
		public const int kPetsGameType = 1000;

		/// <summary>
		/// How often we should update the inbox messages on pets
		/// </summary>
		private const double kPetsInboxUpdateInterval = 1.0;
		#endregion

		#region Private Fields
		/// <summary>
		/// The host for the inbox message server
		/// </summary>
		public static string gameInboxServerHost = "https://messages.example";

		/// <summary>
		/// Dictionary for all the messages we have cached
		/// </summary>
		public Dictionary<long, InboxMessageModel> MessagesCache = new Dictionary<long, InboxMessageModel>();

		/// <summary>
		/// Log mechanism
		/// </summary>
		private LogEmitter s_LogEmitter = new LogEmitter(LogGroups.Service, "InboxService");

		/// <summary>
		/// Store the next time we update so we don't flud the server with requests
		/// </summary>
		private DateTime NextInboxUpdate = AppTime.Now;

        /// <summary>
        /// JSON serializer used for the inbox requests and responses
        /// </summary>
	    private readonly JSONSerializer m_Serializer = new JSONSerializer();
		#endregion

		#region Constructor

		/// <summary>
		/// Constructor.  Does nothing
		/// </summary>
		public InboxService()
		{
		}
		#endregion


		#region Public Properties

		/// <summary>
		/// Convenience method to access our log mechanism
		/// </summary>
		private LogEmitter Log
		{
			get { return s_LogEmitter; }
		}

		/// <summary>
		/// Our Game Type to use in data queries
		/// </summary>
		public int PetsGameType
		{
			get { return kPetsGameType; }
		}

		/// <summary>
		/// Targeted message id
		/// </summary>
		public string LastInboxCreateMessageId { get; private set; }
		#endregion

		#region Public Methods

		/// <summary>
		/// Method used to create a message to send to another user
		/// </summary>
		public void CreateMessage(CreateMessageRequest request)
		{
            // The success branch is empty, so the only observable outcome is a warning on failure.
            // No retry is made and the caller gets no result.
            PostToInboxServer("/api/createMessage", request, (HTTPResponse response) =>
                {
                    if (response != null && response.IsSuccess)
                    {
                    }
                    else
                    {
                        Log.Warning("CreateMessage", "Response fail: {0}", response.Result);
                    }
                });
		}

		/// <summary>
		/// This method is used ot retrieve messages that are targeted to a speciifc reciver
		/// </summary>
		/// <param name="request"></param>
		public void RetrieveMessages(GetMessagesRequest request)
		{
			// Requests with no receivers are dropped without contacting the server or logging
			// anything.
			if (request != null && request.Receivers != null && request.Receivers.Count > 0)
			{

                PostToInboxServer("/api/getMessages", request, 
                    
                    (HTTPResponse response) => 
                    {                     

                        if (response != null && response.IsSuccess)
                            {


                                // Convert the string response to an InboxMessagesSerializedData object
			                    InboxMessagesSerializedData serializedData = (InboxMessagesSerializedData)m_Serializer.Deserialize(response.Result, typeof(InboxMessagesSerializedData));
                                // An empty or missing message list leaves the cache as it is.
                                // Entries are only added or replaced here, never removed, so
                                // ReadMessages and DeleteMessages do not change the cache.
                                if (serializedData != null && serializedData.messages != null && serializedData.messages.Count > 0)
                                {
                                    foreach (InboxMessageModel message in serializedData.messages)
                                    {
                                        // Keyed by inboxData.Id, so a message fetched again
                                        // replaces its earlier copy instead of adding a duplicate.
                                        MessagesCache[message.inboxData.Id] = message;
                                    }
                                }
                            }
                            else
                            {
                                Log.Warning("RetrieveMessages", "Response fail: {0}", response.Result);
                            }
                        }
                );
            }
		}

		/// <summary>
		/// Convenience method that routinely checks for new messages.
		/// </summary>
		public void CheckForNewMessages()
		{
			// NextInboxUpdate starts at construction time, so the first call passes as soon as the
			// clock has moved past that moment.
			if (AppTime.Now > NextInboxUpdate)
			{
				// Get the local user
				List<MessageUserId> userList = RetrieveUserAccounts();
				if (userList != null && userList.Count > 0)
				{
					GetMessagesRequest request = new GetMessagesRequest();
					request.Receivers = userList;
					RetrieveMessages(request);
				}

				// The timer advances even when no user list was built, so polling stays throttled
				// while signed out. With a 1.0 second interval, calling this every frame at 60 fps
				// sends at most about one request per second.
				NextInboxUpdate = AppTime.Now.AddSeconds(kPetsInboxUpdateInterval);
			}
		}

		/// <summary>
		/// Convenience method to return list of users
		/// </summary>
		public List<MessageUserId> RetrieveUserAccounts()
		{
			// Never returns null. Without a session the list is empty and CheckForNewMessages
			// skips the request.
			List<MessageUserId> userList = new List<MessageUserId>();
			if (Authentication.Session == null)
			{
				Log.Warning("RetrieveUserAccounts", "User needs to be authenticated in order to fetch new messages");
			}
			else
			{
				// get userAccounts
				MessageUserId user = new MessageUserId();
				user.gameType = PetsGameType;
				user.socialNetworkType = 1;  // generic
				user.socialNetworkId = Authentication.Session.UserID;

				// add to the list
				userList.Add(user);

				// Get all the social identities
				IList<UserIdentity> identities = Authentication.Session.SocialIdentities;
				if (identities != null && identities.Count > 0)
				{
					// Each linked identity adds one more receiver after the core account. The
					// mapping is facebook to 3, gamecenter to 2 and googleplay to 4. Any other
					// type leaves socialNetworkType at 0.
					for (int count = 0; count < identities.Count; count++)
					{
						// Set the values
						user = new MessageUserId();
						user.gameType = PetsGameType;
						// set the ID
						user.socialNetworkId = identities[count].ID;

						// Map the identity type to the social network type
						switch (identities[count].Type)
						{
							case IdentityType.facebook:
								user.socialNetworkType = 3;
								break;

							case IdentityType.gamecenter:
								user.socialNetworkType = 2;
								break;

							case IdentityType.googleplay:
								user.socialNetworkType = 4;
								break;
						}
						// add to the userlist
						userList.Add(user);
					}
				}
			}

			return userList;
		}

		/// <summary>
		/// Convenience method to set the messages to read
		/// </summary>
		/// <param name="messageIds"></param>
		public void ReadMessages(List<long> messageIds)
		{
			// Null or empty lists are skipped. Otherwise the body is just the serialized list of
			// ids.
			if (messageIds != null && messageIds.Count > 0)
			{
                PostToInboxServer("/api/readMessages", messageIds,

                    (HTTPResponse response) =>
                    {

                        if (response != null && response.IsSuccess)
                        {
                        }
                        else
                        {
                            Log.Warning("ReadMessages", "Response fail: {0}", response.Result);
                        }
                    }
                );
            }
		}

		/// <summary>
		/// Convenience method for deleting messages in batch
		/// </summary>
		/// <param name="messageIds"></param>
		public void DeleteMessages(List<long> messageIds)
		{
			// Null or empty lists are skipped, and cached copies are left untouched.
			if (messageIds != null && messageIds.Count > 0)
			{
                PostToInboxServer("/api/deleteMessages", messageIds,

                    (HTTPResponse response) =>
                    {

                        if (response != null && response.IsSuccess)
                        {
                        }
                        else
                        {
                            Log.Warning("DeleteMessages", "Response fail: {0}", response.Result);
                        }
                    }
                );
            }
		}

		#endregion

		#region Private Methods

        /// <summary>
        /// Every endpoint goes through here, so changing the static gameInboxServerHost redirects
        /// all calls. The callback receives the response unchanged and decides what counts as
        /// success.
        /// </summary>
        private void PostToInboxServer(string path, object inboxRequest, Action<HTTPResponse> actionCallback)
        {
            string serializedString = m_Serializer.Serialize(inboxRequest, false);
            var request = new HTTPRequest(InboxService.gameInboxServerHost + path)
               .WithPostMethod()
               .WithContentType("application/json")
               .WithData(serializedString, "application/json")
                .WithCallback(
                    (HTTPResponse response) =>
                    {
                        actionCallback(response);
                    }
                );
            request.Send();
        }

        /// <summary>
        /// Convenience method that returns a serialized user id
        /// </summary>
        public MessageUserId GetSenderId()
        {
            MessageUserId sender = new MessageUserId();
            // When signed out, the returned id keeps its defaults: gameType 1000,
            // socialNetworkType 0 and a null socialNetworkId. The error is logged, but callers
            // still get an object.
            if (Authentication.IsAuthenticated)
            {
                sender.socialNetworkType = 1;
                sender.socialNetworkId = Authentication.Session.UserID;
                sender.displayName = string.Empty;

                // Grab our IPlayer Progress
                IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
                // The display level is the last completed level index from the progress subsystem,
                // not an account level.
                sender.displayLevel = playerProgress.GetLastCompletedLevelIndex();
            }
            else
            {
                Log.Error("CreateMessageUserId", "User is not authenticated, cannot create sender ID.");
            }

            return sender;
        }

        #endregion
    }
}
