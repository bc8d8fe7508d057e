using System;
using UnityEngine;

namespace leash.renrobexplugin
{
	/// <summary>
	/// Caches country and language codes per instance and turns single notifications into
	/// one-element stacks.
	/// </summary>
	public abstract class RenrobexPluginBase
	{
		private RenrobexPluginCallbackComponent m_CallbackComponent;

        public abstract int scheduleStackedNotifications(long[] secondsFromNow, string[] title, string[] subtitle, string[] tickerText, string[] extraData, string smallIcon, string largeIcon, int requestCode);

        /// <summary>
        ///   Schedule a notification with data to be fired in seconds from now.
        /// a requestCode of -1 is assigned random
        /// </summary>
        public int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, string smallIcon, string largeIcon, int requestCode = -1)
        {
            // A single notification becomes a stack of one, e.g. secondsFromNow 60 becomes { 60 }.
            return scheduleStackedNotifications(new long[] { secondsFromNow}, new string[] { title }, new string[] { subtitle }, new string[] { tickerText }, new string[] { extraData }, smallIcon, largeIcon, requestCode);
        }
        
		private string m_CountryCode;
		/// <summary>
		///   Determine a string resprenting the 2 lettercode of the devices country code
		/// </summary>
		public string GetCountryCode()
		{
			// null means not fetched yet. A null result is not cached, so retrieval repeats on the
			// next call.
			if (m_CountryCode == null)
            {
                m_CountryCode = RetrieveCountryCode();
            }
            return m_CountryCode;
		}

        /// <summary>
        ///   Subclasses should override this
        /// </summary>
		protected abstract string RetrieveCountryCode();

        /// <summary>
        ///   Determine a string resprenting the 2 lettercode of the devices medium mode selected ( English vs. Spanish )
        /// </summary>
		private string m_LanguageCode;
        public string GetLanguageCode()
		{
			// Same caching rule as GetCountryCode: null results are fetched again.
			if (m_LanguageCode == null)
            {
                m_LanguageCode = RetrieveLanguageCode();
            }
            return m_LanguageCode;
		}

        /// <summary>
        ///   Subclasses should override this
        /// </summary>
		protected abstract string RetrieveLanguageCode(); 

        /// <summary>
        /// Call to make MediaProvider realize  error-notes.xml is on the SD card.
		/// NOTE: iOS do not support media provider and therefore we decided to provide not implementation in the base
        /// </summary>
        public virtual void RunDummyMediaScannerIntent(string sPhotoPath)
		{
		}
        
		// base
        public virtual String GetAndroidAppMetaData(string sKey)
        {
            // Platforms without app meta-data get null.
            return null;
        }

        /// <summary>
        /// Open a URL, on platforms that have specific requirements from their controls they will be handled in there own classes
        /// </summary>
        /// <param name="url">URL.</param>
        public virtual void OpenURL(String url)
        {
        }

        /// <summary>
        /// Determine if a URL can be opened, on platforms that have specific requirements from their controls they will be handled in there own classes
        /// </summary>
        /// <returns><c>true</c>, if phone open U rll can be open URLed, <c>false</c> otherwise.</returns>
        /// <param name="url">URL.</param>
        public virtual bool CanOpenURL(String url)
        {
            // The base reports every URL as not openable. Platform classes override this.
            return false;
         }

		protected void SetupCallbackComponent()
		{
			// Repeated calls return here, so the GameObject and the three debug actions are
			// created only once per instance.
			if (m_CallbackComponent != null)
				return;
			
			GameObject go = new GameObject("RenrobexPlugin_AudioFocus");
			m_CallbackComponent = go.AddComponent<RenrobexPluginCallbackComponent>();
				
			// Debug entries under "Audio" call the component directly to test gain, mute and duck.
			DebugMenu.AddAction("Audio/System Gain", i => m_CallbackComponent.Gain());
			DebugMenu.AddAction("Audio/System Mute", i => m_CallbackComponent.Mute());
			DebugMenu.AddAction("Audio/System Duck", i => m_CallbackComponent.Duck());
		}
	}
	
	class RenrobexPluginCallbackComponent : MonoBehaviour
	{
		private Assets.Pets.Scripts.IAudioManager m_AudioManager;
		
		void Awake()
		{
			// Looked up once. Gain, Duck and Mute all use this reference.
			m_AudioManager = leash.core.subsystems.SubsystemContainerSingleton<leash.core.subsystems.GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>();
		}
		
		public void Gain()
		{
			m_AudioManager.RestoreMusicVolume();
		}
		
		public void Duck()
		{
			m_AudioManager.DuckMusic();
		}
		
		public void Mute()
		{
			m_AudioManager.MuteMusicVolume();
		}
	}
}
