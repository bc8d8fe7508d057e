// Stand-in for Prime31 Etcetera's EtceteraAndroidManager (the native side's events); raised by EtceteraAndroid's StandIn helpers.
using System;

public class EtceteraAndroidManager : Prime31.AbstractManager
{
	// Fired when a button of an alert is pressed, with the button's text.
	public static event Action<string> alertButtonClickedEvent;

	// Fired when an alert is backed out of.
	public static event Action alertCancelledEvent;

	// Fired when a local notification is received, with its data.
	public static event Action<string> notificationReceivedEvent;

	internal static void RaiseAlertButtonClicked(string buttonText)
	{
		Action<string> handler = alertButtonClickedEvent;
		if (handler != null)
		{
			handler(buttonText);
		}
	}

	internal static void RaiseAlertCancelled()
	{
		Action handler = alertCancelledEvent;
		if (handler != null)
		{
			handler();
		}
	}
}
