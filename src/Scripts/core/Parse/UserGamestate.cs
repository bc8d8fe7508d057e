using System;
using System.IO;
using com.ea.pets.model.proto;
using leash.core.logging;
using leash.core.network;
using Serializer = com.ea.pets.model.Serializer;

/// <summary>
/// The player's game state on the game server (/rest/user/{id}/gamestate, protobuf): LoadGamestate fetches it
/// (PlayerStateDTO keeps the last one fetched, and GameStateLoadedSuccessEvent announces it); SaveGamestate posts
/// it with the hash of the state the player last had from the server, and the server answers whether that hash
/// still matches its copy (when not, it sends its copy to merge with). A 401 or 404 raises the network alarms.
/// </summary>
public static class UserGamestate
{
	public const string kGamestateEndpoint = "/rest/user/{0}/gamestate";
	public const string kLastHashHeader = "last_hash";
	public const string kSavePointHeader = "save_point";
	private const string kProtobufType = "application/x-protobuf";

	private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Service, "UserGamestate" );
	private static readonly Serializer s_Serializer = new Serializer();

	/// <summary>
	/// The state last fetched from the server; null before one is.
	/// </summary>
	public static PlayerStateDTO PlayerStateDTO { get; private set; }

	public static void LoadGamestate( Action<PlayerStateDTO> callback )
	{
		HTTPRequest request = MakeRequest( "LoadGamestate" );
		if ( request == null )
		{
			Answer( callback, null );
			return;
		}

		request.WithGetMethod().WithCallback( response =>
		{
			PlayerStateDTO state = null;
			if ( response.IsSuccess )
			{
				state = Read<PlayerStateDTO>( response, "LoadGamestate" );
				if ( state != null )
				{
					PlayerStateDTO = state;
					ZEventSystem.Raise( new GameStateLoadedSuccessEvent() );
				}
			}
			else
			{
				s_Log.Warning( "LoadGamestate", "Loading the game state failed: {0}", response.Error );
				NetworkUtility.RaiseAndReturnNetworkAlarms( response );
			}
			Answer( callback, state );
		} ).Send();
	}

	public static void SaveGamestate( PlayerStateDTO state, Action<SetPlayerStateResponse> callback, string lastHash, string savePointID )
	{
		HTTPRequest request = state != null ? MakeRequest( "SaveGamestate" ) : null;
		if ( request == null )
		{
			Answer( callback, null );
			return;
		}

		MemoryStream body = new MemoryStream();
		s_Serializer.Serialize( body, state );

		s_Log.Info( "SaveGamestate", "Saving the game state ({0})", savePointID );
		request.WithPostMethod()
			.WithHeader( kLastHashHeader, lastHash ?? string.Empty )
			.WithHeader( kSavePointHeader, savePointID ?? string.Empty )
			.WithData( body.ToArray(), kProtobufType )
			.WithCallback( response =>
			{
				SetPlayerStateResponse answer = null;
				if ( response.IsSuccess )
				{
					answer = Read<SetPlayerStateResponse>( response, "SaveGamestate" );
				}
				else
				{
					s_Log.Warning( "SaveGamestate", "Saving the game state failed: {0}", response.Error );
					NetworkUtility.RaiseAndReturnNetworkAlarms( response );
				}
				Answer( callback, answer );
			} ).Send();
	}

	/// <summary>
	/// Deletes the player's state on the server (a debug reset) and forgets the fetched one.
	/// </summary>
	public static void ResetGameState()
	{
		PlayerStateDTO = null;
		HTTPRequest request = MakeRequest( "ResetGameState" );
		if ( request != null )
		{
			request.WithMethod( "DELETE" ).Send();
		}
	}

	private static HTTPRequest MakeRequest( string method )
	{
		UserSession session = Authentication.Session;
		if ( session == null )
		{
			s_Log.Warning( method, "No session: the game state is not synced" );
			return null;
		}

		string uri = Singleton<GAEHelper>.Instance.CreateUri( kGamestateEndpoint, session.UserID );
		return new HTTPRequest( uri ).WithUser( session.UserID ).WithSessionKey( session.SessionID );
	}

	private static T Read<T>( HTTPResponse response, string method ) where T : class
	{
		try
		{
			return s_Serializer.Deserialize( new MemoryStream( response.Bytes ?? new byte[0], false ), null, typeof(T) ) as T;
		}
		catch ( Exception e )
		{
			s_Log.Error( method, "Unreadable answer ({0} bytes): {1}", response.Bytes == null ? 0 : response.Bytes.Length, e.Message );
			return null;
		}
	}

	private static void Answer<T>( Action<T> callback, T value )
	{
		if ( callback != null )
		{
			callback( value );
		}
	}
}
