using System;
using System.Collections;
using System.Collections.Generic;

using leash.core.facebook;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.usermanager;

namespace leash.game.facebook
{
	/// <summary>
	/// Keeps the message center's count of unread gift app requests (those the player has not seen in the message
	/// center yet) and raises UnreadRequestsChanged when it changes. A received gift that the player collects is
	/// granted once, and remembered as pending until Facebook no longer lists its request.
	/// </summary>
	public class MessageCenterManager : ISubsystem, IMessageCenterManager
	{
		public MessageCenterManager()
		{
		}

		public event UnreadAppRequestsChangedCallback UnreadRequestsChanged;

		public int UnreadAppRequestCount { get; private set; }

		public int InvitesReceived { get; private set; }

		#region ISubsystem

		public Type[] GetDependencies()
		{
			return new Type[] { typeof(IFacebookManager), typeof(IUserManager) };
		}

		public IEnumerator Initialize(SubsystemContainer container)
		{
			m_Facebook = container.Get<IFacebookManager>();
			m_User = container.Get<IUserManager>().currentUser;

			LoadIds(UserGameKeys.LocServKeys.MessageCenterManager_ReadRequests, m_ReadRequests);
			LoadIds(UserGameKeys.LocServKeys.MessageCenterManager_PendingGifts, m_PendingGifts);

			m_Facebook.Updated += HandleFacebookUpdated;
			m_Facebook.LoggedInStatusChanged += HandleLoggedInStatusChanged;

			Recount();
			yield return InitializeResult.Success;
		}

		public void Shutdown()
		{
			if (m_Facebook != null)
			{
				m_Facebook.Updated -= HandleFacebookUpdated;
				m_Facebook.LoggedInStatusChanged -= HandleLoggedInStatusChanged;
			}
		}

		#endregion

		public void MarkAllRequestsAsRead()
		{
			List<string> ids = new List<string>();
			m_Facebook.GetAppRequests<GiftAppRequestData>(ids);

			bool changed = false;
			for (int i = 0, count = ids.Count; i < count; ++i)
			{
				if (ids[i] != null && m_ReadRequests.Add(ids[i]))
				{
					changed = true;
				}
			}

			if (changed)
			{
				SaveIds(UserGameKeys.LocServKeys.MessageCenterManager_ReadRequests, m_ReadRequests);
			}
			Recount();
		}

		public void AddPendingGiftForRequest(AppRequest<GiftAppRequestData> request)
		{
			if (request == null || request.Data == null)
			{
				return;
			}

			string id = request.Info.Id;
			if (id != null)
			{
				if (m_ReadRequests.Add(id))
				{
					SaveIds(UserGameKeys.LocServKeys.MessageCenterManager_ReadRequests, m_ReadRequests);
				}

				if (!m_PendingGifts.Add(id))
				{
					// Already collected: the request is waiting for its deletion on Facebook.
					Log.Info("AddPendingGiftForRequest", "Request {0} was already collected", id);
					Recount();
					return;
				}
				SaveIds(UserGameKeys.LocServKeys.MessageCenterManager_PendingGifts, m_PendingGifts);
			}

			// A friend's request for a life gives nothing; a received gift is the player's now (the message center's row
			// shows it collected: no doober).
			if (!request.Data.IsRequest)
			{
				Log.Info("AddPendingGiftForRequest", "Collecting {0} x{1} from request {2}", request.Data.GiftType, request.Data.Quantity, id);
				zFriendFlixUser.acceptGift(request.Data.GiftType, request.Data.Quantity, false, kGiftSource, false);
			}

			Recount();
		}

		private void HandleFacebookUpdated(UpdateResult result)
		{
			if (!result.Success)
			{
				return;
			}

			// Forget the requests that Facebook no longer lists: they will not come back.
			HashSet<string> listed = new HashSet<string>();
			List<string> ids = new List<string>();
			m_Facebook.GetAppRequests<IAppRequestData>(ids);
			for (int i = 0, count = ids.Count; i < count; ++i)
			{
				if (ids[i] != null)
				{
					listed.Add(ids[i]);
				}
			}

			if (m_ReadRequests.RemoveWhere(id => !listed.Contains(id)) > 0)
			{
				SaveIds(UserGameKeys.LocServKeys.MessageCenterManager_ReadRequests, m_ReadRequests);
			}
			if (m_PendingGifts.RemoveWhere(id => !listed.Contains(id)) > 0)
			{
				SaveIds(UserGameKeys.LocServKeys.MessageCenterManager_PendingGifts, m_PendingGifts);
			}

			Recount();
		}

		private void HandleLoggedInStatusChanged(bool loggedIn)
		{
			Recount();
		}

		private void Recount()
		{
			int unread = 0;
			int invites = 0;
			if (m_Facebook.IsLoggedIn)
			{
				List<string> gifts = new List<string>();
				m_Facebook.GetAppRequests<GiftAppRequestData>(gifts);
				for (int i = 0, count = gifts.Count; i < count; ++i)
				{
					string id = gifts[i];
					if (id == null || (!m_ReadRequests.Contains(id) && !m_PendingGifts.Contains(id)))
					{
						++unread;
					}
				}

				List<string> inviteIds = new List<string>();
				m_Facebook.GetAppRequests<InviteAppRequestData>(inviteIds);
				invites = inviteIds.Count;
			}

			InvitesReceived = invites;
			if (unread == UnreadAppRequestCount)
			{
				return;
			}

			UnreadAppRequestCount = unread;
			UnreadAppRequestsChangedCallback changed = UnreadRequestsChanged;
			if (changed != null)
			{
				changed(unread);
			}
		}

		private void LoadIds(string key, HashSet<string> ids)
		{
			string serialized = m_User.getString(key, "[]", UserDataStore.LocalAndServer);

			IList<object> deserialized = null;
			try
			{
				deserialized = MiniJSON.Json.Deserialize(serialized) as IList<object>;
			}
			catch (Exception)
			{
			}

			if (deserialized == null)
			{
				Log.Warning("LoadIds", "Failed to deserialize {0}", key);
				return;
			}

			foreach (object id in deserialized)
			{
				string idString = id as string;
				if (idString != null)
				{
					ids.Add(idString);
				}
			}
		}

		private void SaveIds(string key, HashSet<string> ids)
		{
			m_User.setString(key, MiniJSON.Json.Serialize(new List<string>(ids)), UserDataStore.LocalAndServer);
			m_User.save(UserDataStore.LocalAndServer, "Message Center");
		}

		private const string kGiftSource = "Facebook Gift";

		private IFacebookManager m_Facebook;
		private ICurrentUser m_User;

		// Ids of the gift requests the player has seen in the message center.
		private readonly HashSet<string> m_ReadRequests = new HashSet<string>();

		// Ids of the requests the player has collected (or answered) whose deletion on Facebook is not confirmed yet.
		private readonly HashSet<string> m_PendingGifts = new HashSet<string>();

		private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Social, "MessageCenterManager");
		private LogEmitter Log { get { return s_Log; } }
	}
}
