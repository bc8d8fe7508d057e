/*
 * Tracks when lives were last sent to each friend, to enforce a gifting cooldown. A map from
 * friend id to a timestamp string is loaded from the current user's data at initialize and checked
 * against the configured cooldown. It is written back to local and server storage each time a gift
 * is recorded.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using leash.core.logging;
using leash.core.subsystems;
using leash.core.time;
using leash.game.usermanager;

namespace leash.game.facebook
{
	internal class GiftManager : ISubsystem, IGiftManager
	{
		public GiftManager()
		{
		}

		#region ISubsystem

		/// <summary>
		/// The current user comes from IUserManager, which LoadData reads during Initialize.
		/// </summary>
		public Type[] GetDependencies()
		{
			return new Type[] { typeof(IUserManager) };
		}

		public IEnumerator Initialize(SubsystemContainer container)
		{
			LoadData();
			yield return InitializeResult.Success;
		}

		public void Shutdown()
		{
		}

		#endregion

		public bool CanSendLivesToFriend(string friendId)
		{
			// A friend can be gifted once the remaining time is zero or negative, which includes
			// friends who were never gifted.
			TimeSpan remaining = GetTimeUntilFriendCanBeGifted(friendId);
			return remaining.Ticks <= 0L;
		}

		public TimeSpan GetTimeUntilFriendCanBeGifted(string friendId)
		{
			string lastGifted;
			// A friend with no entry has no cooldown, so the remaining time is zero.
			if (!m_Data.TryGetValue(friendId, out lastGifted))
			{
				return new TimeSpan(0);
			}

			DateTime lastGiftedTime = leash.core.time.TimeUtils.ParseDateTime(lastGifted, AppTime.Now);
			// Example: with the default of 24 hours, a gift recorded at 10:00 and checked at 16:00
			// the same day leaves 18 hours. From 10:00 the next day on, the result is zero or
			// negative.
			int hoursBetweenCooldown = Config.getValue<int>("HoursBetweenGiftingCooldown", 24);
			DateTime nextAvailable = lastGiftedTime.AddHours(hoursBetweenCooldown);
			return nextAvailable - AppTime.Now;
		}

		/// <summary>
		/// Overwrites any earlier time for this friend and saves at once, so the cooldown restarts
		/// from now. The K specifier keeps the time zone in the stored text.
		/// </summary>
		public void SetLivesSentToFriend(string friendId)
		{
			// this could take a little bit so lets just say now for a moment
			m_Data[friendId] = AppTime.Now.ToString("yyyy-MM-ddTHH:mm:ssK");
			SaveData("Sent Lives");
		}

		private void SaveData(string savePointID)
		{
			leash.game.usermanager.ICurrentUser currentUser =
				leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.usermanager.IUserManager>().currentUser;

			string data = null;
			try
			{
				// Serialization errors are swallowed here and caught by the null check below, in
				// which case nothing is stored or saved.
				data = MiniJSON.Json.Serialize(m_Data);
			}
			catch (Exception)
			{
			}

			if (data == null)
			{
				Log.Error("SaveData", "Fialed to serialize save data");
				return;
			}

			currentUser.setString(kGiftingDataKey, data, UserDataStore.LocalAndServer);

			// save sooner rather than later
			currentUser.save(UserDataStore.LocalAndServer, savePointID);
		}

		private void LoadData()
		{
			leash.game.usermanager.ICurrentUser currentUser =
				leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<leash.game.usermanager.IUserManager>().currentUser;

			// A missing key defaults to an empty JSON object, which loads no entries.
			string serializedData = currentUser.getString(kGiftingDataKey, "{}", UserDataStore.LocalAndServer);

			IDictionary<string, object> deserialized = null;
			try
			{
				deserialized = MiniJSON.Json.Deserialize(serializedData) as Dictionary<string, object>;
			}
			catch (Exception)
			{
			}

			// If the stored text does not parse to an object, loading stops and the map stays
			// empty, so every friend can be gifted.
			if (deserialized == null)
			{
				Log.Warning("LoadData", "Failed to deserialize gifting data");
				return;
			}

			foreach (KeyValuePair<string, object> kvp in deserialized)
			{
				// Entries whose value is not a string are skipped rather than failing the whole
				// load.
				string valueString = kvp.Value as string;
				if (valueString == null)
				{
					Log.Warning("LoadData", "Null or non string entry in gifting data");
					continue;
				}
				m_Data.Add(kvp.Key, valueString);
			}
		}

		/// <summary>
		/// The user-data key under which the map is stored as JSON.
		/// </summary>
		private const string kGiftingDataKey = "ChallengeGiftedFriendsList";

		// maps friend id to last sent date
		private Dictionary<string, string> m_Data = new Dictionary<string, string>();

		private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Social, "GiftManager");
		private LogEmitter Log { get { return s_Log; } }
	}
}
