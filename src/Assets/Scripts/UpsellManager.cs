/*
 * A subsystem that picks, persists and ends a single active upsell promotion. Once player prefs
 * load, LocalLoad restores the ended promotion ids and the saved active upsell, ending the upsell
 * if its time ran out. GetActiveUpsell lazily chooses the newest eligible definition from app
 * config. HandlePromotionEnd, reached from an Upsell's timer or purchase, records the id, clears a
 * matching active upsell and raises UpsellPromotionEndEvent. Both the ended-id list and the active
 * upsell are saved under fixed keys to local and server user storage.
 */
using System;
using System.Collections.Generic;
using leash.core.iap;
using leash.core.logging;
using leash.core.network;
using leash.core.subsystems;
using leash.core.time;
using leash.game.progress;
using leash.game.usermanager;
using leash.game.util;
using WelmeRa;
using UnityEngine;

namespace leash.game.upsell
{
	public class UpsellPromotionEndEvent : ZGameEvent
	{
	}

	public class UpsellManager : ISubsystem, IUpsellManager
	{
		public Type[] GetDependencies()
		{
			return new Type[] {
				typeof( IGAEServiceSubsystem),
				typeof( IUserManager)
			};
		}

		public System.Collections.IEnumerator Initialize(SubsystemContainer container)
		{
			m_GAE = container.Get<IGAEServiceSubsystem>();
			m_CurrentUser = container.Get<IUserManager>().currentUser;

			WelmeRa.PlayerPrefs.Instance.ExecuteAfterLoad(LocalLoad);
		    yield return InitializeResult.Success;
        }

		public void Shutdown()
		{
			m_GAE = null;
			m_CurrentUser = null;
		}

		/// <summary>
		/// Runs only while no upsell is active. A definition qualifies if its id has not ended,
		/// device time is strictly between its parsed start and end, and the 1-based player level
		/// is within minLevel..maxLevel inclusive. Example: level index 4 gives level 5, which
		/// qualifies for min 5 and max 10. CompareTo sorts the latest start first, so upsells[0] is
		/// the newest; it is started and saved at once.
		/// </summary>
		public Upsell GetActiveUpsell ()
		{
			if(m_ActiveUpsell == null && m_GAE.AppConfig.upsells != null)
			{
				List<UpsellDefinition> upsells = new List<UpsellDefinition>();
				// Go through upsells in progression/reference data
				foreach(UpsellDefinition upsell in m_GAE.AppConfig.upsells)
				{
					// Compare upsell start and end dates with device time
					// Use ended promotion list for filter first
					if(!m_EndedPromotionIds.Contains(upsell.promotionId))
					{
						DateTime startTime = System.DateTime.Parse(upsell.startTime);
						DateTime endTime = System.DateTime.Parse(upsell.endTime);

						if(AppTime.Now > startTime && AppTime.Now < endTime)
						{
							IPlayerProgress progress = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();

							//Player level starts at 0, upsell min and max level starts at 1
							int playerLevel = progress.GetFurthestUnlockedLevel().OverallLevelIndex + 1;

							if(playerLevel >= upsell.minLevel && playerLevel <= upsell.maxLevel)
							{
								upsells.Add(upsell);
							}
						}
					}
				}

				if(upsells.Count > 0)
				{
					upsells.Sort();
					m_ActiveUpsell = new Upsell(upsells[0]);
					m_ActiveUpsell.StartUpSellPromotion();
					SaveActiveUpsell();
				}
			}

			return m_ActiveUpsell;
		}

		/// <summary>
		/// The id is appended even if it is already present, and saved right away.
		/// </summary>
		public void HandlePromotionEnd (string id)
		{
			m_EndedPromotionIds.Add(id);
			SaveEndedPromotionIds();

			// If the ended promotion ID is the same as the ID of the active upsell,
			// clear the active upsell and raise an event to remove the upsell button from the level map
			if(m_ActiveUpsell != null && m_ActiveUpsell.m_Definition.promotionId == id)
			{
				m_ActiveUpsell = null;
				SaveActiveUpsell();
				ZEventSystem.Raise(new UpsellPromotionEndEvent());
			}
		}

		private void LocalLoad()
		{
			// The ended ids must be loaded first, because LoadActiveUpsell may call
			// HandlePromotionEnd, which adds to that list and saves it.
			m_EndedPromotionIds = LoadEnededPromotionIds();
			m_ActiveUpsell = LoadActiveUpsell();

			DebugMenu.AddAction("Upsell/Clear Upsell", DebugClearUpsell);
		}

		/// <summary>
		/// Resets both saved keys only; the in-memory list and active upsell are left unchanged.
		/// </summary>
		private void DebugClearUpsell(int val)
		{
			m_CurrentUser.setString("EndedUpsellPromotions", "[]", UserDataStore.LocalAndServer);
			m_CurrentUser.setString("ActiveUpsellPromotion", string.Empty, UserDataStore.LocalAndServer);
			m_CurrentUser.save(UserDataStore.LocalAndServer, "DEBUG - Clear Upsell");
		}
		
		private void SaveEndedPromotionIds()
		{
			string promoList = MiniJSON.Json.Serialize(m_EndedPromotionIds);
			m_CurrentUser.setString("EndedUpsellPromotions", promoList, UserDataStore.LocalAndServer);
			m_CurrentUser.save(UserDataStore.LocalAndServer, "Saving ended Upsell promotion ids");
		}

		/// <summary>
		/// A missing key defaults to "[]". Parse exceptions are swallowed and end up as an empty
		/// list. Entries that are not strings, or are empty, are skipped with a warning.
		/// </summary>
		private List<string> LoadEnededPromotionIds()
		{
			List<string> idList = new List<string>();
			string savedPromoList = m_CurrentUser.getString("EndedUpsellPromotions", "[]", UserDataStore.LocalAndServer);

			List<object> parsedList = null;
			try
			{
				parsedList = MiniJSON.Json.Deserialize(savedPromoList) as List<object>;
			}
			catch(Exception)
			{}

			if(parsedList != null)
			{
				for(int i = 0; i < parsedList.Count; i++)
				{
					string id = parsedList[i] as string;
					if(!String.IsNullOrEmpty(id))
					{
						idList.Add(id);
					}
					else
					{
						Log.Warning("LoadEnededPromotionIds", "id entry is not a string: {0}", parsedList[i]);
					}
				}
			}
			else
			{
				Log.Warning("LoadEnededPromotionIds", "Failed to parse saved promotion ids");
			}

			return idList;
		}

		/// <summary>
		/// m_ActiveUpsell may be null here, for example after HandlePromotionEnd.
		/// </summary>
		private void SaveActiveUpsell()
		{
			JSONSerializer serializer = new JSONSerializer();
			string upsell = serializer.Serialize(m_ActiveUpsell, false);

			// Save upsell
			m_CurrentUser.setString("ActiveUpsellPromotion", upsell, UserDataStore.LocalAndServer);
			m_CurrentUser.save(UserDataStore.LocalAndServer, "Saving active Upsell promotion");
		}

		/// <summary>
		/// An upsell that was started and has no time left is ended through HandlePromotionEnd.
		/// m_ActiveUpsell is not yet assigned at that point, so no UpsellPromotionEndEvent is
		/// raised. Any other restored upsell is restarted, which re-arms its timer.
		/// </summary>
		private Upsell LoadActiveUpsell()
		{
			JSONSerializer serializer = new JSONSerializer();
			string activePromo = m_CurrentUser.getString("ActiveUpsellPromotion", string.Empty, UserDataStore.LocalAndServer);
			Upsell activeUpsell = (Upsell)serializer.Deserialize(activePromo, typeof(Upsell));

			if(activeUpsell != null)
			{
				// handle case where an upsell shouldn't be active anymore due to time passing since save
				if(activeUpsell.m_IsStarted && activeUpsell.GetRemainingTimeInSeconds() <= 0)
				{
					HandlePromotionEnd(activeUpsell.m_Definition.promotionId);
					activeUpsell = null;
				}
				// otherwise start up sell
				else
				{
					activeUpsell.StartUpSellPromotion();
				}
			}

			return activeUpsell;
		}

		private static readonly LogEmitter m_LogEmitter = new LogEmitter(LogGroups.Util, "UpsellManager");
		private static LogEmitter Log
		{
			get { return m_LogEmitter; }
		}

		private IGAEServiceSubsystem m_GAE = null;
		private ICurrentUser m_CurrentUser = null;

		private Upsell m_ActiveUpsell;
		private List<string> m_EndedPromotionIds;
	}
}
