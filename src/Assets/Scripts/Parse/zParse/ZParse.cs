using System;
using System.Collections;
using System.Text;
using leash.core.config;
using leash.core.logging;
using Procurios.Public;

/// <summary>
/// Calls the Parse REST API (at ConfigSettings.ParseServerUrl) as the app set in zParseSettings: cloud functions
/// are POSTed to /functions/{name} with their parameters as JSON; objects are read and stored under /classes/{class}.
/// </summary>
public static class ZParse
{
	public const string kFunctionsEndpoint = "/functions/";
	public const string kClassesEndpoint = "/classes/";

	private static readonly LogEmitter s_Log = new LogEmitter( LogGroups.Service, "ZParse" );

	public static string AppID { get; set; }

	public static string RestApiKey { get; set; }

	public static bool Logging { get; set; }

	/// <summary>
	/// Runs the cloud function (with another app's credentials when given); a timeout of 0 waits as long as HTTP does.
	/// </summary>
	public static ZParseOperation CloudCall( string function, Hashtable parameters, int timeoutSecs, string applicationID, string restApiKey )
	{
		string body = JSON.JsonEncode( parameters ?? new Hashtable() ) ?? "{}";
		return Send( kFunctionsEndpoint + function, "POST", body, timeoutSecs, applicationID, restApiKey );
	}

	internal static ZParseOperation Send( string endpoint, string method, string body, int timeoutSecs, string applicationID, string restApiKey )
	{
		ZParseOperation operation = new ZParseOperation();
		string url = ConfigSettings.ParseServerUrl + endpoint;
		if ( Logging )
		{
			s_Log.Info( "Send", "{0} {1} {2}", method, url, body );
		}

		HTTPRequest request = new HTTPRequest( url )
			.WithMethod( method )
			.WithHeader( "X-Parse-Application-Id", applicationID ?? AppID ?? string.Empty )
			.WithHeader( "X-Parse-REST-API-Key", restApiKey ?? RestApiKey ?? string.Empty )
			.WithCallback( response => OnResponse( operation, response ) );
		if ( body != null )
		{
			request.WithData( body, "application/json" );
		}
		if ( timeoutSecs > 0 )
		{
			request.WithTimeout( timeoutSecs );
		}
		request.Send();
		return operation;
	}

	private static void OnResponse( ZParseOperation operation, HTTPResponse response )
	{
		Hashtable answer = string.IsNullOrEmpty( response.Result ) ? null : JSON.JsonDecode( response.Result ) as Hashtable;
		string error = null;
		if ( !response.IsSuccess )
		{
			error = ( answer != null && answer["error"] != null ) ? answer["error"].ToString() : response.Error;
			s_Log.Warning( "OnResponse", "Parse call failed: {0}", error );
		}
		else if ( Logging )
		{
			s_Log.Info( "OnResponse", "Parse answered: {0}", response.Result );
		}
		operation.Complete( error, answer );
	}
}
