/*
 * Declares native bridge calls for local notifications, a keep-alive service, audio focus, locale
 * and device queries, URL and invite sharing, and a string key-value store.
 */
namespace leash.renrobexplugin
{
	public interface IRenrobexPlugin
	{
		string	getBundleVersion ();
		
		void	SetKeepAliveNotificationData( string title, string text, string smallIcon, string largeIcon );
		void	StartKeepAliveService();
		void	StopKeepAliveService();
		
		/// <summary>
		/// requestCode defaults to -1 here. The stacked variant instead takes parallel arrays
		/// indexed together, shares one pair of icons, and requires a requestCode.
		/// </summary>
		int		scheduleNotification ( long secondsFromNow, string title, string subtitle, string tickerText, string extraData, string smallIcon, string largeIcon, int requestCode = -1);
		int		scheduleStackedNotifications ( long[] secondsFromNow, string[] title, string[] subtitle, string[] tickerText, string[] extraData, string smallIcon, string largeIcon, int requestCode);
		void	cancelNotification ( int requestCode );
		
		string	getAndClearNotificationData ();
		
		void	StartAudioListener();
		void	StopAudioListener();
		
		bool	RequestAudioFocus();
		void	AbandonAudioFocus();
		bool	ShouldSecondaryAudioBeSilenced();
		
		string	GetCountryCode();
		string	GetLanguageCode();
		bool	isTablet();
		
		void	RunDummyMediaScannerIntent( string sPhotoPath );
		
		string	GetAndroidAppMetaData( string sKey );
		
		// Custom
		void	OpenURL( string url );
		bool	CanOpenURL( string url );
		bool	ShowEmailInvite( string subject, string body );
		bool	ShowSMSInvite( string body );

		// Match3Network
		string ReadMatchThreeNetworkValueForKey(string key);
		void WriteMatchThreeNetworkValueForKey(string key, string value);
		void ResetMatchThreeNetworkValueForKey(string key);
	}
}
