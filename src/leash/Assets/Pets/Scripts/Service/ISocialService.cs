using System;

/// <summary>
/// Describes methods to be implemented by a social service.
/// </summary>
public interface ISocialService
{
    bool IsLoggedIn { get; }
    string UserID { get; }
    string UserName { get; }
    string ExternalAuthCode { get; }
    SocialServices SocialServiceType { get; }
    /// <summary>
    /// The only settable member; every other property is read-only through this interface.
    /// </summary>
    string LoginSource { get; set; }
    bool IsKillSwitchEnabled { get; }

	/// <summary>
	/// Force one request to issue an external authentication code for the user,
	/// to be used in tokenization for the Saga server. the boolean in the
	/// callback doesn't indicate success or failure, because the external code
	/// is sent through a bridge to native code and it doesn't happen immediately.
	/// If we want to communicate back success, we should refactor the external
	/// code retrieval to be fully native first
	/// </summary>
	void GetExternalAuthCode(Action<bool> callback);

    void Shutdown();
}
