// Stand-in for the Upsight Unity SDK (Upsight, UpsightManager, UpsightReward, UpsightPurchase): no billboard content is
// ever ready, managed variables keep their defaults, and no reward or purchase is ever delivered. What the game sends
// (milestones, user attributes, opt-out status) is recorded so that it can be read back.
using System;
using System.Collections.Generic;

public static class Upsight
{
	private static readonly object s_Lock = new object();
	private static readonly List<string> s_Milestones = new List<string>();
	private static readonly Dictionary<string, object> s_UserAttributes = new Dictionary<string, object>();

	// Stand-in only: true once init() was called.
	public static bool StandInInitialized { get; private set; }

	// Stand-in only: the last opt-out status the game set.
	public static bool StandInOptedOut { get; private set; }

	// Stand-in only: the milestone scopes recorded, in order.
	public static List<string> StandInMilestones
	{
		get
		{
			lock (s_Lock)
			{
				return new List<string>(s_Milestones);
			}
		}
	}

	// Stand-in only: the latest value of each user attribute the game set.
	public static Dictionary<string, object> StandInUserAttributes
	{
		get
		{
			lock (s_Lock)
			{
				return new Dictionary<string, object>(s_UserAttributes);
			}
		}
	}

	public static void StandInReset()
	{
		lock (s_Lock)
		{
			s_Milestones.Clear();
			s_UserAttributes.Clear();
			StandInInitialized = false;
			StandInOptedOut = false;
		}
	}

	public static void init()
	{
		StandInInitialized = true;
	}

	public static void setOptOutStatus(bool optOutStatus)
	{
		StandInOptedOut = optOutStatus;
	}

	public static bool getManagedBool(string tag)
	{
		return false;
	}

	public static int getManagedInt(string tag)
	{
		return 0;
	}

	public static string getManagedString(string tag)
	{
		return string.Empty;
	}

	public static bool isContentReadyForBillboardWithScope(string scope)
	{
		return false;
	}

	public static void prepareBillboard(string scope)
	{
	}

	public static void destroyBillboard(string scope)
	{
	}

	public static void recordMilestoneEvent(string scope, Dictionary<string, object> properties)
	{
		lock (s_Lock)
		{
			s_Milestones.Add(scope);
		}
	}

	public static void setUserAttributeInt(string key, int value)
	{
		SetAttribute(key, value);
	}

	public static void setUserAttributeBool(string key, bool value)
	{
		SetAttribute(key, value);
	}

	public static void setUserAttributeString(string key, string value)
	{
		SetAttribute(key, value);
	}

	public static void setUserAttributeFloat(string key, float value)
	{
		SetAttribute(key, value);
	}

	public static void setUserAttributeDate(string key, DateTime value)
	{
		SetAttribute(key, value);
	}

	private static void SetAttribute(string key, object value)
	{
		lock (s_Lock)
		{
			s_UserAttributes[key] = value;
		}
	}
}

public static class UpsightManager
{
	public static event Action<string> onBillboardAppearEvent;
	public static event Action<string> onBillboardDismissEvent;
	public static event Action<UpsightReward> billboardDidReceiveRewardEvent;
	public static event Action<UpsightPurchase> billboardDidReceivePurchaseEvent;
	public static event Action<List<string>> managedVariablesDidSynchronizeEvent;
}

public class UpsightReward
{
	public string productIdentifier { get; private set; }

	public int quantity { get; private set; }

	public override string ToString()
	{
		return string.Format("[UpsightReward: productIdentifier={0}, quantity={1}]", productIdentifier, quantity);
	}
}

public class UpsightPurchase
{
	public string productIdentifier { get; private set; }

	public override string ToString()
	{
		return string.Format("[UpsightPurchase: productIdentifier={0}]", productIdentifier);
	}
}
