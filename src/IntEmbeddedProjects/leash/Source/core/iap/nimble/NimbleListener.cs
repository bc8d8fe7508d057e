/*
 * Turns bridge notifications into a .NET event. Each instance owns one bridge listener, which
 * ListenFor registers per notification name. Its callbacks reach Notified, and notifications
 * reported for any other listener are dropped.
 */
using System.Collections.Generic;

namespace leash.core.iap.nimble
{
	public class NimbleListener : INimbleListener, System.IDisposable
	{
		private readonly NimbleBridge_NotificationListener m_Listener;

		public event NimbleCallback Notified;

		public NimbleListener()
		{
			m_Listener = new NimbleBridge_NotificationListener(OnNotification);
		}

		public void Dispose()
		{
			m_Listener.Dispose();
		}

		public void ListenFor(string notificationName)
		{
			NimbleBridge_NotificationCenter.RegisterListener(notificationName, m_Listener);
		}

		private void OnNotification(string notificationName, Dictionary<string, object> userData, NimbleBridge_NotificationListener listener)
		{
			if (listener != m_Listener)
			{
				return;
			}

			// Copying to a local means an unsubscribe between the check and the call cannot leave
			// a null handler.
			var handler = Notified;
			if (handler != null)
			{
				handler(notificationName, userData);
			}
		}
	}
}
