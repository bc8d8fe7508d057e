using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using leash.core.facebook;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.analytics;
using leash.game.progress;

/// <summary>
/// The game's custom telemetry events. Each is built as an AnalyticsEventData named after the event, with its
/// values in order, and handed to the IAnalytics subsystem when it is initialized and the player is tracked.
/// </summary>
public static class AnalyticsService
{
	private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Telemetry, "AnalyticsService" );

	[ThreadStatic]
	private static bool s_Sending;

	#region Events

	public static void LogEvent_AchievementProgress( string achievement, string method )
	{
		Send( "AchievementProgress", achievement, method );
	}

	public static void LogEvent_CoinsEarned( int coins, string source, bool purchased )
	{
		Send( "CoinsEarned", coins, source, purchased );
	}

	public static void LogEvent_ConnectivityError( string scope, string message )
	{
		Send( "ConnectivityError", scope, message );
	}

	public static void LogEvent_EnergyEarned( int lives, string source )
	{
		Send( "EnergyEarned", lives, source );
	}

	public static void LogEvent_FacebookSignIn( string location )
	{
		Send( "FacebookSignIn", location );
	}

	public static void LogEvent_GameLoadFunnel( float time, string step )
	{
		Send( "GameLoadFunnel", step, time );
	}

	public static void LogEvent_GameStartFriendsNum()
	{
		IFacebookManager facebook = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
		List<User> friends = new List<User>();
		if ( facebook != null )
		{
			facebook.GetFriends( friends );
		}
		Send( "GameStartFriendsNum", friends.Count );
	}

	public static void LogEvent_GameStartInventory()
	{
		Send( "GameStartInventory" );
	}

	public static void LogEvent_GameStartWalletBalance()
	{
		Send( "GameStartWalletBalance" );
	}

	public static void LogEvent_GameplayError( string scope, string message )
	{
		Send( "GameplayError", scope, message );
	}

	public static void LogEvent_GooglePlaySignIn()
	{
		Send( "GooglePlaySignIn" );
	}

	public static void LogEvent_PNPrompt( string answer )
	{
		Send( "PNPrompt", answer );
	}

	public static void LogEvent_PremiumCurrencyPurchase( string cents, string premiumCurrency, string grindCurrency, string itemId )
	{
		Send( "PremiumCurrencyPurchase", cents, premiumCurrency, grindCurrency, itemId );
	}

	public static void LogEvent_StoreVisit( string location, string source )
	{
		Send( "StoreVisit", location, source );
	}

	public static void LogEvent_UI_Interaction( string screen, string element, string value )
	{
		Send( "UI_Interaction", screen, element, value );
	}

	#endregion

	#region Custom events

	public static void LogCustomEvent_AppStart1()
	{
		Send( "AppStart1" );
	}

	public static void LogCustomEvent_AppStart2()
	{
		Send( "AppStart2" );
	}

	public static void LogCustomEvent_BannerAdServed( string location, string size )
	{
		Send( "BannerAdServed", location, size );
	}

	public static void LogCustomEvent_ChaseObjectCaught( int objectNumber, int levelIndex, IDictionary rewards )
	{
		Send( "ChaseObjectCaught", objectNumber, levelIndex, RewardsToString( rewards ) );
	}

	public static void LogCustomEvent_EA2AdInit( string location )
	{
		Send( "EA2AdInit", location );
	}

	public static void LogCustomEvent_EA2AdReward( string reward )
	{
		Send( "EA2AdReward", reward );
	}

	public static void LogCustomEvent_EA2Funnel( string location, bool adAvailable, string action, string result )
	{
		Send( "EA2Funnel", location, adAvailable, action, result );
	}

	public static void LogCustomEvent_FBRequest( string location, SendAppRequestResult result, string request )
	{
		Send( "FBRequest", location, request, result.Status, result.GetQuantitySent() );
	}

	public static void LogCustomEvent_Facebook()
	{
		IFacebookManager facebook = SubsystemContainerSingleton<GameSystems>.Get<IFacebookManager>();
		Send( "Facebook", facebook != null && facebook.IsLoggedIn );
	}

	public static void LogCustomEvent_FeatureInteraction( string feature, string location = "", string action = "", IDictionary rewards = null )
	{
		Send( "FeatureInteraction", feature, location, action, RewardsToString( rewards ) );
	}

	public static void LogCustomEvent_InterstitialAdServed( string location, string type )
	{
		Send( "InterstitialAdServed", location, type );
	}

	public static void LogCustomEvent_Legal( int age )
	{
		Send( "Legal", age );
	}

	public static void LogCustomEvent_OfferwallAdInit( string location )
	{
		Send( "OfferwallAdInit", location );
	}

	public static void LogCustomEvent_OfferwallAdReward( string reward )
	{
		Send( "OfferwallAdReward", reward );
	}

	public static void LogCustomEvent_OrangeThroneCarrotsCollected( int carrots, int totalCarrots )
	{
		Send( "OrangeThroneCarrotsCollected", carrots, totalCarrots );
	}

	public static void LogCustomEvent_OrangeThroneExtraMovesEarned( int moves )
	{
		Send( "OrangeThroneExtraMovesEarned", moves );
	}

	public static void LogCustomEvent_OrangeThroneReward( bool fromDefeatingSnowball, int rewardIndex, IDictionary rewards )
	{
		Send( "OrangeThroneReward", fromDefeatingSnowball, rewardIndex, RewardsToString( rewards ) );
	}

	public static void LogCustomEvent_RoundStart( LevelRuntime level, PuzzleRoundStartEvent e )
	{
		Send( "RoundStart", LevelNumber( level ), LevelKind( level ) );
	}

	public static void LogCustomEvent_RoundStartPELBERIX1( LevelRuntime level )
	{
		Send( "RoundStartPELBERIX1", LevelNumber( level ) );
	}

	public static void LogCustomEvent_RoundStartPELBERIX2( LevelRuntime level )
	{
		Send( "RoundStartPELBERIX2", LevelNumber( level ) );
	}

	public static void LogCustomEvent_RoundEnd( LevelRuntime level, PuzzleRoundOverEvent e )
	{
		Send( GenerateRoundEndEventData( level, e ) );
	}

	public static void LogCustomEvent_RoundEndPELBERIX1( LevelRuntime level, PuzzleRoundOverEvent e )
	{
		Send( "RoundEndPELBERIX1", LevelNumber( level ) );
	}

	public static void LogCustomEvent_RoundEndPELBERIX2( PuzzleRoundOverEvent e )
	{
		Send( "RoundEndPELBERIX2" );
	}

	/// <summary>
	/// The round end event of the level, to send now or to keep and send at the next start.
	/// </summary>
	public static AnalyticsEventData GenerateRoundEndEventData( LevelRuntime level, PuzzleRoundOverEvent e )
	{
		return MakeEventData( "RoundEnd", LevelNumber( level ), LevelKind( level ) );
	}

	#endregion

	private static int LevelNumber( LevelRuntime level )
	{
		return level != null ? level.OverallLevelIndex + 1 : 0;
	}

	private static string LevelKind( LevelRuntime level )
	{
		return level != null && level.IsChallengeLevel ? "Quest" : "Level";
	}

	private static string RewardsToString( IDictionary rewards )
	{
		if ( rewards == null )
		{
			return string.Empty;
		}

		List<string> parts = new List<string>();
		foreach ( DictionaryEntry reward in rewards )
		{
			parts.Add( reward.Key + ":" + reward.Value );
		}
		return string.Join( ",", parts.ToArray() );
	}

	private static AnalyticsEventData MakeEventData( string eventName, params object[] values )
	{
		AnalyticsEventData data = new AnalyticsEventData( eventName );
		for ( int i = 0; i < values.Length; i++ )
		{
			data.Add( SynergyTrackingEventKey.EVT_KEYTYPE_ENUMERATION, Convert.ToString( values[i], CultureInfo.InvariantCulture ) );
		}
		return data;
	}

	private static void Send( string eventName, params object[] values )
	{
		Send( MakeEventData( eventName, values ) );
	}

	/// <summary>
	/// Hands the event to the analytics subsystem, on the main thread. An event raised while one is
	/// being handed on (an error logged by the analytics themselves) is dropped.
	/// </summary>
	private static void Send( AnalyticsEventData data )
	{
		if ( !Samite.IsMainThread() )
		{
			Samite.DispatchToMainThread( () => Send( data ) );
			return;
		}

		if ( s_Sending )
		{
			return;
		}

		s_Sending = true;
		try
		{
			IAnalytics analytics = SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>();
			if ( analytics == null )
			{
				s_Log.Info( "Send", "Analytics not initialized, event {0} dropped", data.m_oDataDictionary["eventType"] );
				return;
			}

			if ( analytics.IsTracking() )
			{
				analytics.LogEvent( data );
			}
		}
		finally
		{
			s_Sending = false;
		}
	}
}
