/*
 * Declares the Swrve subsystem: resource attributes per experiment, read with a caller default,
 * and live-update values by key as an int or an index list. It also has a pending live-update flag
 * that callers may set, a kill state and localization by language and key. Events cover currency
 * given, purchases with cost and quantity, and named events with optional string parameters.
 */
using System.Collections.Generic;
using leash.core.subsystems;

namespace leash.core.swrve
{
	public interface ISwrve : ISubsystem
	{
		Dictionary<string, Dictionary<string, string>> GetCachedUserResourcesDiff();

		T GetResourceAttribute<T>(string experiment, string attribute, T defaultValue);

		List<int> IndicesLiveUpdate(string key);

		int IntegerLiveUpdate(string key);

		bool IsKilled { get; }

		bool LiveUpdatePending { get; set; }

		string Localize(string language, string key);

		// This comes from Unity's MonoBehaviour
		void OnDisable();

		// This comes from Unity's MonoBehaviour
		void OnEnable();

		void SendCurrencyGivenEvent(int givenAmount);

		void SendEvent(string name);

		void SendEvent(string name, Dictionary<string, string> parameters);

		void SendPurchaseEvent(string item, int cost, int quantity);
	}
}
