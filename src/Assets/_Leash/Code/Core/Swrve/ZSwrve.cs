using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using leash.core.logging;
using leash.core.subsystems;
using leash.core.swrve;
using UnityEngine;

/// <summary>
/// The game's Swrve subsystem (analytics and A/B tests): a MonoBehaviour that GameStartup lists among its
/// MonoBehaviour subsystems and registers for ISwrve. It keeps the events it is sent, in order, so that they
/// can be read back, and answers each resource attribute (A/B test value) with the caller's default:
/// no Swrve service is reached, so no user resources come in.
/// </summary>
public class ZSwrve : MonoBehaviour, ISwrve
{
	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Telemetry, "ZSwrve");

	public const string kPurchaseEvent = "Swrve.user_purchase";
	public const string kCurrencyGivenEvent = "Swrve.currency_given";

	/// <summary>
	/// An event as it was sent: its name and its parameters (empty when none were given).
	/// </summary>
	public class SentEvent
	{
		public string Name { get; private set; }
		public Dictionary<string, string> Parameters { get; private set; }

		public SentEvent(string name, Dictionary<string, string> parameters)
		{
			Name = name;
			Parameters = parameters;
		}
	}

	private readonly List<SentEvent> m_SentEvents = new List<SentEvent>();

	public static ZSwrve instance { get; private set; }

	/// <summary>
	/// The events sent so far, oldest first.
	/// </summary>
	public IList<SentEvent> SentEvents
	{
		get { return m_SentEvents.AsReadOnly(); }
	}

	public bool IsKilled
	{
		get { return false; }
	}

	public bool LiveUpdatePending { get; set; }

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void OnEnable()
	{
	}

	public void OnDisable()
	{
	}

	#region ISubsystem

	public Type[] GetDependencies()
	{
		return new Type[0];
	}

	public IEnumerator Initialize(SubsystemContainer container)
	{
		instance = this;
		yield return InitializeResult.Success;
	}

	public void Shutdown()
	{
		m_SentEvents.Clear();
		LiveUpdatePending = false;
	}

	#endregion

	public Dictionary<string, Dictionary<string, string>> GetCachedUserResourcesDiff()
	{
		return new Dictionary<string, Dictionary<string, string>>();
	}

	/// <summary>
	/// The value of an attribute of a resource (an A/B test). No user resources come from a Swrve service
	/// here, so every attribute answers the caller's default.
	/// </summary>
	public T GetResourceAttribute<T>(string experiment, string attribute, T defaultValue)
	{
		s_Log.Info("GetResourceAttribute", "{0}.{1}: default {2}", experiment, attribute, defaultValue);
		return defaultValue;
	}

	public List<int> IndicesLiveUpdate(string key)
	{
		return new List<int>();
	}

	public int IntegerLiveUpdate(string key)
	{
		return 0;
	}

	public string Localize(string language, string key)
	{
		return null;
	}

	public void SendEvent(string name)
	{
		SendEvent(name, null);
	}

	public void SendEvent(string name, Dictionary<string, string> parameters)
	{
		if (string.IsNullOrEmpty(name))
		{
			s_Log.Warning("SendEvent", "Event without a name dropped");
			return;
		}
		Dictionary<string, string> copy = (parameters != null) ? new Dictionary<string, string>(parameters) : new Dictionary<string, string>();
		m_SentEvents.Add(new SentEvent(name, copy));
		s_Log.Info("SendEvent", "{0} ({1} parameters)", name, copy.Count);
	}

	public void SendPurchaseEvent(string item, int cost, int quantity)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters["item"] = item;
		parameters["cost"] = cost.ToString(CultureInfo.InvariantCulture);
		parameters["quantity"] = quantity.ToString(CultureInfo.InvariantCulture);
		SendEvent(kPurchaseEvent, parameters);
	}

	public void SendCurrencyGivenEvent(int givenAmount)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters["given_amount"] = givenAmount.ToString(CultureInfo.InvariantCulture);
		SendEvent(kCurrencyGivenEvent, parameters);
	}
}
