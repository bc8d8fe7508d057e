using UnityEngine;

#if UNITY_IPHONE
using MonoTouch.ObjCRuntime;
#endif

namespace leash.renrobexplugin
{
	/// <summary>
	///   Interace to all the services provider by the Renrobex Plugin
	/// </summary>
	public interface IRenrobexPlugin
	{
        /// <summary>
        ///   Schedule a notification with data to be fired in seconds from now.
        /// </summary>
        int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, string smallIcon, string largeIcon, int requestCode);

        /// <summary>
		///   Return a two letter country code associated wiht the local device location.
        /// </summary>
		string GetCountryCode();

        /// <summary>
        ///   Return a two letter language code of the local device.
        /// </summary>
		string GetLanguageCode();
	}
}
