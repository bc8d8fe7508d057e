/*
 * Turns push notifications on or off for the current user. Register records the opt-in in user
 * keys, then, unless the SYNERGY kill switch is present, derives a birth date from the stored age
 * and starts the native push service only for users at or above the age threshold. The four
 * callbacks only log their results, and UnRegister only deletes the local notification keys.
 */
using System;
using Evvano.Common.Util;
using leash.core.subsystems;
using leash.core.logging;
using leash.core.time;
using leash.core.killswitches;
using leash.core.config.model;


public static class ZPushNotifications
{
	private static LogEmitter 	s_LogEmitter = new LogEmitter(LogGroups.App, "ZPushNotifications");
	/// <summary>
	/// Minimum age for registration; a missing age reads as 0 and is therefore never registered.
	/// </summary>
	private const int kPushNoteAgeRequirement = 13;
	
	public static bool EnabledAtSystemLevel()
	{
		return true;
	}
	
	public static void Register()
	{
		ZUserKeys.SetBool("EnableNotifications", true);
		ZUserKeys.Save();
		
		if (!Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent (KillSwitch.SYNERGY))
		{
			// Falls back to the literal "default" when there is no session.
			string userid = "default";
			if(Authentication.Session != null)
			{
				userid = Authentication.Session.UserID;
			}
			
			// get age from saga server
			int userage = zCurrentUser.instance.getInt("COPPAAge", 0, UserDataStore.LocalAndServer);
			
			// convert age to birthdate
        	DateTime estimatedBirthDate = AppTime.Now.AddYears(-userage);
			
			// should send to sandbox? default false
			bool sendToSandbox = false;
			sendToSandbox = Config.getValue<bool>("ENSUseSandbox", sendToSandbox);
			
			if(userage >= kPushNoteAgeRequirement)
			{
				s_LogEmitter.Info("Register", "Push notification registration for User Alias: {0}, age: {1}, birthdate: {2}, sandbox: {3}", userid, userage, estimatedBirthDate.ToString("yyyy-MM"), sendToSandbox);
				// The birth date is passed as seconds since the Unix epoch; e.g. age 20 gives a
				// date 20 years before now, which becomes a large positive seconds value.
				NimbleBridge_PushTNG.GetComponent().Start(userid, estimatedBirthDate.Subtract(TimeUtils.UnixEpoch).TotalSeconds, sendToSandbox, OnRegistrationSuccess, OnConnectionError, OnTrackingSuccess, OnGetInAppSuccess);
			}
			else
			{
				s_LogEmitter.Info("Register", "User did not mmeet the age requirement, alias: {0}, age: {1}", userid, userage);
			}
		}
	}
	
	/// <summary>
	/// Removes only the locally stored keys and saves them; it makes no call to the push service.
	/// </summary>
	public static void UnRegister()
    {
        ZUserKeys.DeleteKey("EnableNotificationPromptCount");
        ZUserKeys.DeleteKey("EnableNotifications");
        ZUserKeys.DeleteKey("LastEnableNotificationPromptDate");
        ZUserKeys.Save();
    }
	
	static void OnRegistrationSuccess(int statusCode, string registrationToken)
	{
		s_LogEmitter.Info("OnRegistrationSuccess", "Push note registration success. Status: {0}", statusCode);
	}
	
	static void OnConnectionError(int statusCode, string errorMessage)
	{
		s_LogEmitter.Info("OnConnectionError", "Push note connection error. Status: {0}, Error: {1}",statusCode, errorMessage);
	}
	
	static void OnTrackingSuccess(int statusCode, string trackingData)
	{
		s_LogEmitter.Info("OnTrackingSuccess", "Push note tracking success. Status: {0}, Data: {1}",statusCode, trackingData);
	}
	
	static void OnGetInAppSuccess(int statusCode, string inAppNotificationData)
	{
		s_LogEmitter.Info("OnGetInAppSuccess", "Push note get in app success. Status: {0}, Data: {1}",statusCode, inAppNotificationData);
	}
	
}
