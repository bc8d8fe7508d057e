/*
 * Grants a config-driven login promotion only when no receipt carrying the current promo name is
 * found, and keeps receipts of what was shown. Receipts are stored as JSON arrays in two user
 * stores: a device-only list, and an authoritative list saved both locally and to the server.
 * Check loads the promo definition and both lists, then prunes expired authoritative receipts. For
 * users with a social identity, it moves each device-only receipt into the authoritative list, or
 * restores its reward from the authoritative one. It then shows the reward if no receipt exists
 * and the promo has not expired, records a new receipt, and saves. SetRewardAccepted later stamps
 * that receipt's AcceptTime.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using leash.core.config;
using leash.core.logging;
using leash.core.time;
using leash.core.subsystems;
using leash.game.localization;
using leash.game.progress;
using MiniJSON;

using Credit = zCrazyKitchenCredits.Credit;

namespace leash.game.logic
{
	public class PromotionalRewardUtil
	{
		/// <summary>
		/// Records one shown promo. AcceptTime keeps its default value until SetRewardAccepted sets
		/// it.
		/// </summary>
		private class LoginPromoReceipt
		{
			public string Name;
			public string Reward;
			public int Quantity;
			public DateTime AcceptTime;
			public DateTime PromoExpireTime;
		}
		
		private struct LoginPromoDefinition
		{
			public string CurrentName;
			public string Reward;
			public string UIDescKey;
			public DateTime ExpireTime;
			public int Quantity;
		}
		
		/// <summary>
		/// Debug menu keys. When the override key is on, GetLoginPromoDefinition takes the promo
		/// from the other keys here instead of from game config.
		/// </summary>
		public const string 	kDebugOverrideKey 		= "LoginRewards/Override";
		public const string 	kDebugNameKey 			= "LoginRewards/Promo Name";
		public const string 	kDebugRewardKey 		= "LoginRewards/Reward";
		public const string 	kDebugUIDescKey 		= "LoginRewards/UIDescKey";
		public const string 	kDebugQuantity			= "LoginRewards/Quantity";
		public const string 	kDebugExpireDate		= "LoginRewards/ExpireDate";

		private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Util, "PromotionalRewardUtil" );
		
		public static void Check()
		{
			bool hasCloudSave = HasCloudSave();
			LoginPromoDefinition def = new LoginPromoDefinition();
			GetLoginPromoDefinition( ref def );
			List<LoginPromoReceipt> localReceipts = GetLocalReceipts();
			List<LoginPromoReceipt> authorativeReceipts = GetAuthorativeReceipts();
			
			//in any case, prune and expired promo receipts
			bool saveNeeded = PruneExpiredReceipts( authorativeReceipts );
			
			// Local receipts are walked back-to-front so that RemoveAt(i) never shifts an entry
			// that has not been visited yet. Afterwards the local list is empty.
			if( hasCloudSave )
			{
				//This user has a cloud save, so they are definitely on new code and, in the worst case, our authorative receipts are empty since they have never been offline
				for( int i = localReceipts.Count - 1; i >= 0; i-- )
				{
					LoginPromoReceipt localReceipt = localReceipts[i];
					// Matching is by exact Name, and the first receipt with that name wins.
					LoginPromoReceipt authorativeReceipt = FindReceiptForPromoName( authorativeReceipts, localReceipt.Name );
					if( authorativeReceipt != null )
					{
						//There is an authorative receipt, likely from a previous login so just adjust the game's state
						RestoreFromReceipt( localReceipt, authorativeReceipt );
					}
					else
					{
						//There is no authorative receipt, this is because they went offline during the receipt process right after accepting a promo, so move to auth and remove local
						authorativeReceipts.Add( localReceipt );
						saveNeeded = true;
					}
					localReceipts.RemoveAt( i );
				}
			}
			
			// Without a cloud save, the device-only list decides the outcome and receives the new
			// receipt; with a cloud save, the authoritative list does.
			List<LoginPromoReceipt> promoReceipts = (hasCloudSave) ? authorativeReceipts : localReceipts;
			if( ShouldRewardBeGiven( def.CurrentName, def.ExpireTime, promoReceipts ) )
			{
				ShowRewardUI( def.CurrentName, def.Reward, def.UIDescKey, def.Quantity );
				LoginPromoReceipt newReceipt = new LoginPromoReceipt();
				newReceipt.Name = def.CurrentName;
				newReceipt.Reward = def.Reward;
				newReceipt.Quantity = def.Quantity;
				newReceipt.PromoExpireTime = def.ExpireTime;
				promoReceipts.Add( newReceipt );
				// This is a reference comparison. Only a receipt added to the authoritative list
				// forces that list to be saved; the local list is saved in every case below.
				if( promoReceipts == authorativeReceipts )
				{
					saveNeeded = true;
				}
			}
			
			//always save local receipts since we will always either have some or need to record that we don't
			SaveLocalReceipts( localReceipts );
			
			if( saveNeeded )
			{
				SaveAuthorativeReceipts( authorativeReceipts );
			}
		}
		
		private static void GetLoginPromoDefinition( ref LoginPromoDefinition def )
		{
			// With the override off (the default), values come from game config, falling back to
			// empty strings and a quantity of 1.
			if ( DebugMenu.GetBool( kDebugOverrideKey, false ) )
			{
				GetLoginPromoDefinitionDebug( ref def );
			}
			else
			{
				IGameConfigManager configManager = SubsystemContainerSingleton<GameSystems>.Get<IGameConfigManager>();
				def.CurrentName = configManager.GetString( "LoginPromoName", string.Empty );
				def.Reward = configManager.GetString( "LoginPromoReward", string.Empty );
				def.UIDescKey = configManager.GetString( "LoginPromoUIDescKey", string.Empty );
				def.Quantity = configManager.GetValue<int>( "LoginPromoRewardQuantity", 1 );				
				string expireTime = configManager.GetString( "LoginPromoExpireTime", string.Empty );
				TimeUtils.TryParseExactUTC( expireTime, "yyyy-MM-ddTHH:mm:ssK", out def.ExpireTime ); // invalid formatting equates to a minValue DateTime, which equates to expired
			}
		}
		
		[Conditional( "DEBUG" )]
		private static void GetLoginPromoDefinitionDebug( ref LoginPromoDefinition def )
		{
			def.CurrentName = DebugMenu.GetString( kDebugNameKey, string.Empty );
			def.Reward = DebugMenu.GetString( kDebugRewardKey, string.Empty );
			def.UIDescKey = DebugMenu.GetString( kDebugUIDescKey, string.Empty );	
			// The debug quantity falls back to 0, unlike the config path, which falls back to 1.
			def.Quantity = DebugMenu.GetInt( kDebugQuantity, 0 );
			string expireTimeDebug = DebugMenu.GetString( kDebugExpireDate, string.Empty );
			TimeUtils.TryParseExactUTC( expireTimeDebug, "yyyy-MM-ddTHH:mm:ssK", out def.ExpireTime );
		}
		
		private static List<LoginPromoReceipt> GetLocalReceipts()
		{
			return GetReceipts( "LocalLoginPromoReceipts", UserDataStore.Local );
		}
		
		private static List<LoginPromoReceipt> GetAuthorativeReceipts()
		{
			return GetReceipts( "LoginPromoReceipts", UserDataStore.LocalAndServer );
		}
		
		private static void SaveLocalReceipts( List<LoginPromoReceipt> receipts )
		{
			SaveReceipts( "LocalLoginPromoReceipts", UserDataStore.Local, receipts );
		}
		
		private static void SaveAuthorativeReceipts( List<LoginPromoReceipt> receipts )
		{
			SaveReceipts( "LoginPromoReceipts", UserDataStore.LocalAndServer, receipts );
		}
		
		/// <summary>
		/// Reads the JSON array stored under key. Anything that does not parse as an array yields
		/// an empty list. Entries that ParseReceipt rejects are dropped.
		/// </summary>
		private static List<LoginPromoReceipt> GetReceipts( string key, UserDataStore store )
		{
			bool hasParseError = false;
			List<LoginPromoReceipt> receipts = new List<LoginPromoReceipt>();
			string receiptStr = string.Empty;
			if( zCurrentUser.instance != null )
			{
				receiptStr = zCurrentUser.instance.getString( key, "[]", store );
			}
			object receiptsObj = Json.Deserialize( receiptStr );
			List<object> receiptsList = receiptsObj as List<object>;
			if ( receiptsList == null )
			{
				s_Log.Warning("GetReceipts", "Failed to parse receipts for data store: {0}, json: {1}", store.ToString(), receiptStr );
				return receipts;
			}
			for( int i = 0, count = receiptsList.Count; i < count; ++i )
			{
				object receiptObj = receiptsList[i];
				LoginPromoReceipt receipt = ParseReceipt( receiptObj );
				if( receipt == null )
				{
					hasParseError = true;
				}
				else
				{
					receipts.Add( receipt );
				}
			}
			// One warning covers all rejected entries. For example, a stored list of 3 with 1 bad
			// entry returns 2 receipts and logs once.
			if( hasParseError )
			{
				s_Log.Warning("GetReceipts", "Failed to parse a receipt for data store {0}: json: {1}", store.ToString(), receiptStr );
			}
			return receipts;
		}
		
		/// <summary>
		/// Writes the whole list, replacing whatever is stored under key. DateTimes are written as
		/// text in the same format that ParseReceipt reads.
		/// </summary>
		private static void SaveReceipts( string key, UserDataStore store, List<LoginPromoReceipt> receipts )
		{
			List<object> serializedReceiptsList = new List<object>();
			for( int i = 0, count = receipts.Count; i < count; ++i )
			{
				object serializedReceipt = SerializeReceipt( receipts[i] );
				serializedReceiptsList.Add( serializedReceipt );
			}
			string serialized = Json.Serialize( serializedReceiptsList );
			zCurrentUser.instance.setString( key, serialized, store );
		}
		
		/// <summary>
		/// Returns null for an entry that is not a dictionary, lacks a key or holds a value of the
		/// wrong type. Any other exception propagates to the caller.
		/// </summary>
		private static LoginPromoReceipt ParseReceipt( object receiptObj )
		{
			try
			{
				Dictionary<string, object> receiptDict = (Dictionary<string, object>)receiptObj;				
				LoginPromoReceipt receipt = new LoginPromoReceipt();
				receipt.Name = (string) receiptDict[ "Name" ];
				receipt.Reward = (string) receiptDict[ "Reward" ];
				// Convert.ToInt32 accepts whichever numeric type the JSON parser produced, where a
				// direct unboxing cast to int would throw for a mismatched type.
				receipt.Quantity = Convert.ToInt32( receiptDict[ "Quantity" ] );
				TimeUtils.TryParseExactUTC( (string) receiptDict[ "AcceptTime" ], "yyyy-MM-ddTHH:mm:ssK", out receipt.AcceptTime );
				TimeUtils.TryParseExactUTC( (string) receiptDict[ "PromoExpireTime" ], "yyyy-MM-ddTHH:mm:ssK", out receipt.PromoExpireTime );
				return receipt;
			}
			catch( Exception ex )
			{
				if( ex is KeyNotFoundException ||
			    	ex is InvalidCastException ||
			    	ex is OverflowException ||
			    	ex is FormatException )
				{
					return null;
				}
				else
				{
					throw;
				}
			}
		}
		
		private static object SerializeReceipt( LoginPromoReceipt receipt )
		{
			Dictionary<string, object> receiptDict = new Dictionary<string, object>();
			receiptDict[ "Name" ] = receipt.Name;
			receiptDict[ "Reward" ] = receipt.Reward;
			receiptDict[ "Quantity" ] = receipt.Quantity;
			receiptDict[ "AcceptTime" ] = receipt.AcceptTime.ToString( "yyyy-MM-ddTHH:mm:ssK" );
			receiptDict[ "PromoExpireTime" ] = receipt.PromoExpireTime.ToString( "yyyy-MM-ddTHH:mm:ssK" );
			return receiptDict;
		}
		
		/// <summary>
		/// The reward is given only when no receipt carries this name and the current app time is
		/// strictly before expireTime.
		/// </summary>
		private static bool ShouldRewardBeGiven( string promoName, DateTime expireTime, List<LoginPromoReceipt> receipts )
		{
			LoginPromoReceipt receipt = FindReceiptForPromoName( receipts, promoName );
			return receipt == null && AppTime.Now < expireTime;
		}
		
		/// <summary>
		/// Picks its list the same way Check does, so the receipt that Check added for the shown
		/// credit is found by its promo name.
		/// </summary>
		public static void SetRewardAccepted( Credit credit )
		{
			string promoName = credit.promoName;
			s_Log.Assert( !string.IsNullOrEmpty( promoName ), "SetRewardAccepted", "Why are we getting a credit without an associated promo name?" );
			bool hasCloudSave = HasCloudSave();
			List<LoginPromoReceipt> receipts = ( hasCloudSave ) ? GetAuthorativeReceipts() : GetLocalReceipts();
			LoginPromoReceipt localReceipt = FindReceiptForPromoName( receipts, promoName );
			if( localReceipt == null )
			{
				s_Log.Warning("SetRewardAccepted", "Credit's promoName not found in our receipts..");
				return;
			}
			// Only the timestamp changes; the whole list is then written back to the store it was
			// read from.
			localReceipt.AcceptTime = AppTime.Now;
			if( hasCloudSave )
			{
				SaveAuthorativeReceipts( receipts );
			}
			else
			{
				SaveLocalReceipts( receipts );
			}
		}
		
		/// <summary>
		/// The credit carries the promo name so that SetRewardAccepted can find the matching
		/// receipt later.
		/// </summary>
		private static void ShowRewardUI( string promoName, string rewardItemName, string descKey, int quantity )
		{
			string description = PetsLocalization.Get( "strings", descKey );
			Credit credit = new Credit( rewardItemName, quantity, description, "none", string.Empty );
			credit.promoName = promoName;
			
			zCrazyKitchenCredits.instance.AddCredit( credit, true );
		}
		
		/// <summary>
		/// Only infinite-lives rewards are restored, compared case-insensitively by lower-casing
		/// both names. The lives end Quantity hours after the authoritative AcceptTime; for
		/// example, quantity 24 accepted at hour 10 ends 24 hours later.
		/// </summary>
		private static void RestoreFromReceipt( LoginPromoReceipt receipt, LoginPromoReceipt authorative )
		{
			if( receipt.Reward.ToLower() != zFriendFlixUser.GiftTypes.InfiniteLives.ToString().ToLower() )
			{
				//we've only got the one service type right now.. no other option.
				return;
			}
			SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>().PurchaseInfiniteLives( authorative.AcceptTime.AddHours( authorative.Quantity ) );
		}
		
		/// <summary>
		/// Drops receipts whose promo expiry is at or before now, scanning back-to-front so
		/// removals skip nothing. A true result marks the authoritative list for saving.
		/// </summary>
		private static bool PruneExpiredReceipts( List<LoginPromoReceipt> receipts )
		{
			bool anyPruned = false;
			for( int i = receipts.Count - 1; i >= 0; i-- )
			{
				LoginPromoReceipt receipt = receipts[ i ];
				if( receipt.PromoExpireTime <= AppTime.Now )
				{
					receipts.RemoveAt( i );
					anyPruned = true;
				}
			}
			return anyPruned;
		}
		
		private static LoginPromoReceipt FindReceiptForPromoName( List<LoginPromoReceipt> receipts, string promoName )
		{
			for( int i = 0, count = receipts.Count; i < count; ++i )
			{
				LoginPromoReceipt receipt = receipts[i];
				if( receipt.Name == promoName )
				{
					return receipt;
				}
			}
			return null;
		}
		
		/// <summary>
		/// A session with at least one social identity counts as a cloud save. A missing session
		/// counts as none.
		/// </summary>
		private static bool HasCloudSave()
		{
			if( Authentication.Session == null )
			{
				s_Log.Warning("HasCloudSave", "Authentication.Session is null. PromotionRewardUtil.Check should not be called if this is the case." );
				return false;
			}
			return Authentication.Session.SocialIdentities.Count > 0;
		}

	}
}
