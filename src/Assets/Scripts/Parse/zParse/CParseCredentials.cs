/// <summary>
/// The Parse application a cloud call goes to, when it is not the game's own (ZParse.AppID and RestApiKey).
/// </summary>
public class CParseCredentials
{
	public CParseCredentials()
	{
	}

	public CParseCredentials( string applicationID, string restApiKey )
	{
		ApplicationID = applicationID;
		RestApiKey = restApiKey;
	}

	public string ApplicationID { get; set; }

	public string RestApiKey { get; set; }
}
