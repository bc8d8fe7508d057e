using System;
using UnityEngine;
using leash.renrobexplugin;


namespace leash.renrobexplugin
{
	/// <summary>
	/// Android renrobex plugin.
	/// </summary>
	class AndroidRenrobexPlugin : RenrobexPluginBase, IRenrobexPlugin
	{
		// java bridge class name and initalization
		private static AndroidJavaClass pBridgeClass = null;
		private const string AndroidJavaBridgeClass = "com.renrobexplugin.Bridge";
        /// <summary>
        /// Static and lazily created, so one Java class handle is shared by every plugin instance.
        /// </summary>
        private static AndroidJavaClass pJavaBridge
		{
			get
			{
				if (pBridgeClass == null) 
				{
					pBridgeClass = new AndroidJavaClass(AndroidJavaBridgeClass);
					if (pBridgeClass == null) 
					{
						throw new MissingReferenceException(string.Format("RenrobexPlugin failed to load {0} class", AndroidJavaBridgeClass));
					}
				}

				return pBridgeClass;
			}
		}


		// java notification class name and initalization
		private static AndroidJavaClass pNotifClass = null;
		private const string AndroidJavaNotifClass = "com.renrobexplugin.Notifications";
        /// <summary>
        /// Same lazy, static caching as pJavaBridge, but for the notifications class.
        /// </summary>
        private static AndroidJavaClass pJavaNotif
		{
			get
			{
				if (pNotifClass == null) 
				{
					pNotifClass = new AndroidJavaClass(AndroidJavaNotifClass);
					if (pNotifClass == null) 
					{
						throw new MissingReferenceException(string.Format("RenrobexPlugin failed to load {0} class", AndroidJavaNotifClass));
					}
				}
				
				return pNotifClass;
			}
		}

		/// <summary>
		///   Return the android app version
		/// </summary>
		public string getBundleVersion()
		{
			return pJavaBridge.CallStatic<string>("GetBundleVersion");
		}

		/// <summary>
		/// Stores the keep alive notification data passed on when the Keep Alive Service is started
		/// </summary>
		private static string ms_KeepAliveNotificationTitle = string.Empty;
		private static string ms_KeepAliveNotificationText = string.Empty;
		private static string ms_KeepAliveNotificationSmallIcon = string.Empty;
		private static string ms_KeepAliveNotificationLargeIcon = string.Empty;
		/// <summary>
		/// Values are only stored here and take effect on the next StartKeepAliveService call, so
		/// set them first.
		/// </summary>
		public void SetKeepAliveNotificationData(string title, string text, string smallIcon, string largeIcon)
		{
			ms_KeepAliveNotificationTitle = title; 
			ms_KeepAliveNotificationText = text;
			ms_KeepAliveNotificationSmallIcon = smallIcon;
			ms_KeepAliveNotificationLargeIcon = largeIcon;	
		}

		/// <summary>
		///   Start a the Keep Alive Service service.
		/// </summary>
		public void StartKeepAliveService()
		{
			// Sends the last stored values, or empty strings if SetKeepAliveNotificationData was
			// never called.
			pJavaBridge.CallStatic("StartKeepAliveService", ms_KeepAliveNotificationTitle, ms_KeepAliveNotificationText, ms_KeepAliveNotificationSmallIcon, ms_KeepAliveNotificationLargeIcon);
		}

		/// <summary>
		///   Stop a the Keep Alive Service service.
		/// </summary>
		public void StopKeepAliveService()
		{
			pJavaBridge.CallStatic("StopKeepAliveService");
		}

        /// <summary>
        ///   Schedule a notification with data to be fired in seconds from now.
        /// </summary>
        public override int scheduleStackedNotifications(long[] secondsFromNow, string[] title, string[] subtitle, string[] tickerText, string[] extraData, string smallIcon, string largeIcon, int requestCode)
        {
			// Random.Range's upper bound is exclusive, giving codes 0 to Int32.MaxValue - 1. The
			// generated code is not returned, so callers needing cancelNotification must pass
			// their own.
			if( requestCode == -1)
			{
				// generate a unique request code, will have to unschedule exact ones...
	            requestCode = UnityEngine.Random.Range (0, System.Int32.MaxValue);
			}

	   		// The arrays are passed to Java unchanged. The return value comes from Java, not the
	   		// request code.
	   		int retTime = pJavaNotif.CallStatic<int>("scheduleNotifications", secondsFromNow, title, subtitle, tickerText, extraData, smallIcon, largeIcon, requestCode);

	         return retTime;
        }

		/// <summary>
		///   Cancel a stack of notifications given using the schedulStackedNotifications function.
		/// </summary>
		public void cancelNotification(int requestCode)
		{
			// Cancels by request code, covering everything scheduled under it in one stacked call.
			pJavaNotif.CallStatic("cancelNotification", requestCode);
		}

        /// <summary>
        ///   Return valid JSON data of a notification launched via cold start, if no data exists it returns an empty string.
        /// </summary>
        public string getAndClearNotificationData()
        {
            string notificationData = pJavaNotif.CallStatic<string>("getAndClearNotificationData");

            return notificationData;
        }
		
		
		public void StartAudioListener()
		{
			pJavaBridge.CallStatic("StartAudioListener");
		}
		
		public void StopAudioListener()
		{
			pJavaBridge.CallStatic("StopAudioListener");
		}

		bool m_IsFirstAudioFocusRequest = true;
		public bool RequestAudioFocus()
		{
			// Creates the callback GameObject and the Audio debug actions once, before the first
			// focus request.
			SetupCallbackComponent();
			bool success = pJavaBridge.CallStatic<bool>("RequestAudioFocus", m_IsFirstAudioFocusRequest);
			// Cleared after the first call even if it failed, so later requests always send false.
			m_IsFirstAudioFocusRequest = false;
			
			return success;
		}
		
		public void AbandonAudioFocus()
		{
			pJavaBridge.CallStatic("AbandonAudioFocus");
		}
        
        /// <summary>
        ///   Temporary function to resolve SAGA-2653
        /// </summary>
		public bool ShouldSecondaryAudioBeSilenced()
		{
			return false;
		}
		
		/// <summary>
		/// Called by the base class, which caches a non-null result.
		/// </summary>
		protected override string RetrieveCountryCode ()
		{
            string countryCode = pJavaBridge.CallStatic<string>("getCountryCode");
            
            return countryCode;
		}
        
		protected override string RetrieveLanguageCode ()
		{
            string languageCode = pJavaBridge.CallStatic<string>("getLanguage");
            
            return languageCode;
		}

		/// <summary>
		///   Determine if device is a phone or a tablet.
		/// </summary>
		public bool isTablet()
		{
			// Case-insensitive match on "true". Any other text counts as a phone.
			string type = pJavaBridge.CallStatic<string>("isTablet");
			string toLower = type.ToLower();
			return toLower.Equals("true");
        }
		
		public override void RunDummyMediaScannerIntent(string sPhotoPath)
		{
            // The string result from Java is discarded.
            pJavaBridge.CallStatic<string>("RunDummyMediaScannerIntent", sPhotoPath);
        }
		
		public override String GetAndroidAppMetaData(String sKey)
		{
            return pJavaBridge.CallStatic<string>("GetAppMetaDataString", sKey);
		}

		/// <summary>
		///   Opens the application's choice of email app and automatically populates the subject and content with given text.
		///   If there is more than one email app, will open the chooser to choose which email app.
		///   Returns false if there is no email app installed on the device.
		/// </summary>
		/// <returns><c>true</c>, if email to invite an app as set in the manifest file, <c>false</c> otherwise.</returns>
		public bool ShowEmailInvite(String subject, String body)
		{
			return pJavaBridge.CallStatic<bool>("ShowEmailInvite", subject, body); 
		}

		/// <summary>
		///   Opens the application's choice of SMS app and automatically populates the subject and content with given text.  If there is more than one SMS app, will open the chooser to choose which SMS app.
		///   Returns false if there is no SMS app installed on the device.  
		/// </summary>
		/// <returns><c>true</c>, if SMS to invite an app as set in the manifest file, <c>false</c> otherwise.</returns>
		public bool ShowSMSInvite(String body)
		{
			return pJavaBridge.CallStatic<bool>("ShowSMSInvite", body); 
		}				
		#region obsolete
		/// <summary>
		/// Reads the match three network value for key.  OBSOLETE as of Sprint 12. This has been replaced with H2H framework
		/// </summary>
		/// <returns>The match three network value for key.</returns>
		public string ReadMatchThreeNetworkValueForKey(string key)
		{
			return string.Empty;
		}
		
		/// <summary>
		/// Writes the match three network value for key.  OBSOLETE as of Sprint 12.  This has been replaced with H2H framework
		/// </summary>
		public void WriteMatchThreeNetworkValueForKey(string key, string value)
		{
			return;
		}
		
		/// <summary>
		/// Resets the match three network value for key.  OBSOLETE as of Sprint 12.  This has been replaced with H2H framework
		/// </summary>
		public void ResetMatchThreeNetworkValueForKey(string key)
		{
			return;
		}
		#endregion
        
        /// <summary>
        /// Goes through the base helper, so a single notification becomes a stack of one and -1
        /// still gets a random code.
        /// </summary>
        int IRenrobexPlugin.scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, string smallIcon, string largeIcon, int requestCode)
        {
            return base.scheduleNotification(secondsFromNow, title, subtitle, tickerText, extraData, smallIcon, largeIcon, requestCode);
        }

        /// <summary>
        /// Uses the base cache, so Java is queried again only while the result is null.
        /// </summary>
        string IRenrobexPlugin.GetCountryCode ()
        {
            return GetCountryCode();
        }

        string IRenrobexPlugin.GetLanguageCode ()
        {
            return GetLanguageCode();
        }
    }
}
