/*
 * Runtime state for one upsell promotion: its definition, whether it started and when.
 * StartUpSellPromotion stamps the start once and arms a timer that reports the end to the upsell
 * manager. A successful purchase grants the contents and ends the promotion as well. The
 * parameterless constructor serves deserialization.
 */
using System;
using leash.core.iap;
using leash.core.subsystems;
using leash.core.time;

namespace leash.game.upsell
{
	public class Upsell
	{
		public Upsell()
		{
			m_IsStarted = false;
		}

		public Upsell(UpsellDefinition def)
		{
			m_Definition = def;
			m_IsStarted = false;
		}

		/// <summary>
		/// The start time is set only on the first call, so a restored upsell keeps its original
		/// deadline. Each call adds another timer.
		/// </summary>
		public void StartUpSellPromotion()
		{
			if(!m_IsStarted)
			{
				m_IsStarted = true;
				m_StartTime = AppTime.Now;
			}
			
			DateTime timerEndTime = AppTime.Now.AddSeconds(GetRemainingTimeInSeconds());
			
			// add timer
			ITimerManager timerManager = SubsystemContainerSingleton<GameSystems>.Get<ITimerManager>();
			// Start a timer with the passed timespan; call the delegate once when the timer is up with the target end time
			timerManager.AddTimer(timerEndTime, (targetTime) => { PromotionComplete(); });
		}

		private void PromotionComplete()
		{
			IUpsellManager upsellManager = SubsystemContainerSingleton<GameSystems>.Get<IUpsellManager>();
			upsellManager.HandlePromotionEnd(m_Definition.promotionId);
		}
		
		/// <summary>
		/// Example: started at 10:00 with a duration of 3600, and now 10:20 → 2400. The result goes
		/// negative after expiry.
		/// </summary>
		public double GetRemainingTimeInSeconds()
		{
			TimeSpan totalTime = m_StartTime.AddSeconds(m_Definition.duration) - AppTime.Now;
			return totalTime.TotalSeconds;
		}

		public bool IsFree()
		{
			return(string.IsNullOrEmpty(GetMtxIdentifier()));
		}

		/// <summary>
		/// Returns the definition's googleMtxId; a null or empty id makes IsFree true.
		/// </summary>
		public string GetMtxIdentifier()
		{
			string identifier = string.Empty;
			identifier = m_Definition.googleMtxId;

			return identifier;
		}

		public void PurchaseUpsell()
		{
			IIAPManager iapManager = SubsystemContainerSingleton<GameSystems>.Get<IIAPManager>();
			iapManager.PurchaseIAP ( GetMtxIdentifier (), OnIAPProductPurchased );
		}
		
		public void OnIAPProductPurchased( bool bsuccess, int totoalCoinsPurchased )
		{
			if(bsuccess)
			{
				CollectItems();
			}
		}

		/// <summary>
		/// Each content string becomes a RewardItem. The set is credited under the promotion name,
		/// and the promotion is then ended so it stops being active.
		/// </summary>
		public void CollectItems()
		{
			var items = new System.Collections.Generic.List<RewardItem>();
			
			// go through contents list and add puzzle pieces and others to RewardSet for giving out at the end
			for( int i = 0; i < m_Definition.contents.Count; i++)
			{
				RewardItem reward = new RewardItem(m_Definition.contents[i]);
				
				if(reward != null)
				{
					items.Add( reward );
				}
			}

			RewardSet set = new RewardSet(items, m_Definition.promotionName);		
			zCrazyKitchenCredits.AddCredit(set, m_Definition.promotionName);
			PromotionComplete();
		}

		public UpsellDefinition m_Definition { get; private set; }
		public bool m_IsStarted { get; private set; }
		public DateTime m_StartTime { get; private set; }
	}
}
