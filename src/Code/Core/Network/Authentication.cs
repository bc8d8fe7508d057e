using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using leash.core.logging;
using leash.core.network;
using UnityEngine;

/// <summary>
/// Signs the player in to the game server: LoginUser posts the device id to /rest/user/login and keeps the
/// session the server answers with. AuthenticationSuccessEvent is raised on the main thread when a session starts.
/// A sign-in that gets no answer (no network, server unreachable) stays pending and is sent again until one comes.
/// </summary>
public static partial class Authentication
{
	public const string kLoginEndpoint = "/rest/user/login";
	private const float kRetryIntervalSeconds = 5f;

	private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Network, "Authentication" );
	private static readonly JSONSerializer s_Serializer = new JSONSerializer();
	private static readonly object s_Lock = new object();
	private static readonly List<Action<bool>> s_PendingCallbacks = new List<Action<bool>>();

	private static UserSession s_Session;
	private static HTTPRequest s_LoginRequest;

	public static UserSession Session
	{
		get { lock ( s_Lock ) { return s_Session; } }
	}

	public static bool IsAuthenticated
	{
		get { return Session != null; }
	}

	/// <summary>
	/// Signs in with the device's id (forceDevice: as the device's own account, ignoring linked social accounts).
	/// The callback gets true when a session was started; calls made while a sign-in is under way share its answer.
	/// </summary>
	public static void LoginUser( Action<bool> callback, bool forceDevice )
	{
		lock ( s_Lock )
		{
			s_PendingCallbacks.Add( callback );
			if ( s_PendingCallbacks.Count > 1 )
			{
				return;
			}
		}

		LoginRequestDTO body = new LoginRequestDTO();
		body.deviceId = SystemInfo.deviceUniqueIdentifier;
		body.forceDevice = forceDevice;

		string uri = Singleton<GAEHelper>.Instance.CreateUri( kLoginEndpoint );
		s_Log.Info( "LoginUser", "Signing in at {0}", uri );

		s_LoginRequest = new HTTPRequest( uri )
			.WithPostMethod()
			.WithData( s_Serializer.Serialize( body ), "application/json" )
			.WithCallback( OnLoginResponse );
		s_LoginRequest.Send();
	}

	/// <summary>
	/// Ends the session.
	/// </summary>
	public static void Logout()
	{
		lock ( s_Lock )
		{
			s_Session = null;
		}
	}

	private static void OnLoginResponse( HTTPResponse response )
	{
		if ( response.StatusCode == 0 )
		{
			s_Log.Warning( "OnLoginResponse", "Sign-in got no answer: {0}; trying again", response.Error );
			ZProcessor.Instance.StartCoroutine( SendAgain() );
			return;
		}

		UserSession session = null;
		if ( response.IsSuccess )
		{
			LoginResponseDTO answer = null;
			try
			{
				answer = s_Serializer.Deserialize( response.Result, typeof(LoginResponseDTO) ) as LoginResponseDTO;
			}
			catch ( Exception e )
			{
				s_Log.Error( "OnLoginResponse", "Unreadable sign-in answer: {0}", e.Message );
			}

			if ( answer != null && !string.IsNullOrEmpty( answer.userId ) && !string.IsNullOrEmpty( answer.sessionKey ) )
			{
				session = new UserSession( answer.userId, answer.sessionKey, answer.country );
				if ( answer.identities != null )
				{
					foreach ( IdentityDTO identity in answer.identities )
					{
						IdentityType type;
						if ( !Enum.TryParse( identity.type, true, out type ) )
						{
							continue;	// a kind of account this version doesn't know
						}
						UserIdentity ui = new UserIdentity();
						ui.ID = identity.id;
						ui.UserID = answer.userId;
						ui.ExternalID = identity.externalId;
						ui.Type = type;
						session.SocialIdentities.Add( ui );
					}
				}
			}
		}
		else
		{
			s_Log.Warning( "OnLoginResponse", "Sign-in failed: {0}", response.Error );
		}

		List<Action<bool>> callbacks;
		lock ( s_Lock )
		{
			if ( session != null )
			{
				s_Session = session;
			}
			callbacks = new List<Action<bool>>( s_PendingCallbacks );
			s_PendingCallbacks.Clear();
		}

		if ( session != null )
		{
			s_Log.Info( "OnLoginResponse", "Signed in as user {0}", session.UserID );
			ZEventSystem.Raise( new AuthenticationSuccessEvent() );
		}

		foreach ( Action<bool> callback in callbacks )
		{
			if ( callback != null )
			{
				callback( session != null );
			}
		}
	}

	private static IEnumerator SendAgain()
	{
		do
		{
			yield return new WaitForSeconds( kRetryIntervalSeconds );
		}
		while ( !GAEHelper.HasInternet );
		s_LoginRequest.Send();
	}

	private class LoginRequestDTO
	{
		public string deviceId;
		public bool forceDevice;
	}

	private class LoginResponseDTO
	{
		public string userId;
		public string sessionKey;
		public string country;
		public List<IdentityDTO> identities;
	}

	private class IdentityDTO
	{
		public string id;
		public string externalId;
		public string type;
	}
}
