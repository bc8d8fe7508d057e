/*
 * Builds extra query parameters for a URL button. It adds the user's email when logged in and
 * non-empty, then the device ID, model and escaped OS, and finally the version. The version entry
 * has no trailing "&" and must stay last.
 */
using UnityEngine;

public class UISupportButton : UIUrlButton{
	protected override string getAdditionalURIParameters(){
		string parameters = string.Empty;
		if (zCurrentUser.instance.isLoggedIn ()) {
			string email = zCurrentUser.instance.getString ("email", string.Empty, UserDataStore.LocalAndServer);
			if (email.Length > 0) {
				parameters += string.Format ("email={0}&", email);
			}
		}
		parameters += string.Format ("device={0},{1},{2}&", zApplication.deviceID, SystemInfo.deviceModel, WWW.EscapeURL (SystemInfo.operatingSystem));
		return parameters + string.Format ("version={0}", zApplication.getVersion ());
	}
}
