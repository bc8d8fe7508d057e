// Stand-in for EA Nimble's NimbleBridge_NotificationCenter and NimbleBridge_NotificationListener (plain: named notifications delivered to registered listeners on the next frame).
using System;
using System.Collections.Generic;

public class NimbleBridge_NotificationListener : IDisposable
{
	public delegate void NotificationDelegate(string notificationName, Dictionary<string, object> userData, NimbleBridge_NotificationListener listener);

	private readonly NotificationDelegate m_Callback;

	public NimbleBridge_NotificationListener(NotificationDelegate callback)
	{
		m_Callback = callback;
	}

	public void Dispose()
	{
		NimbleBridge_NotificationCenter.UnregisterListener(this);
	}

	internal void Notify(string notificationName, Dictionary<string, object> userData)
	{
		if (m_Callback != null)
		{
			m_Callback(notificationName, userData, this);
		}
	}
}

public static class NimbleBridge_NotificationCenter
{
	private static readonly List<KeyValuePair<string, NimbleBridge_NotificationListener>> s_Listeners = new List<KeyValuePair<string, NimbleBridge_NotificationListener>>();

	public static void RegisterListener(string notificationName, NimbleBridge_NotificationListener listener)
	{
		if (listener == null)
		{
			return;
		}
		lock (s_Listeners)
		{
			s_Listeners.Add(new KeyValuePair<string, NimbleBridge_NotificationListener>(notificationName, listener));
		}
	}

	public static void UnregisterListener(NimbleBridge_NotificationListener listener)
	{
		lock (s_Listeners)
		{
			s_Listeners.RemoveAll(pair => pair.Value == listener);
		}
	}

	// Stand-in only (not Nimble's API): posts a notification as the SDK would; listeners get it on the next
	// frame (or at NimbleBridge_StandIn.DeliverPending()). Tests may call it, e.g. with
	// "nimble.notification.mtx.transactionsrecovered".
	public static void StandInPost(string notificationName, Dictionary<string, object> userData)
	{
		NimbleBridge_StandIn.Enqueue(() => Deliver(notificationName, userData));
	}

	private static void Deliver(string notificationName, Dictionary<string, object> userData)
	{
		List<NimbleBridge_NotificationListener> targets = new List<NimbleBridge_NotificationListener>();
		lock (s_Listeners)
		{
			foreach (KeyValuePair<string, NimbleBridge_NotificationListener> pair in s_Listeners)
			{
				if (pair.Key == notificationName && !targets.Contains(pair.Value))
				{
					targets.Add(pair.Value);
				}
			}
		}
		foreach (NimbleBridge_NotificationListener listener in targets)
		{
			listener.Notify(notificationName, userData);
		}
	}

	internal static void Reset()
	{
		lock (s_Listeners)
		{
			s_Listeners.Clear();
		}
	}
}
