/*
 * Adds no members; all its behavior comes from ZGameEvent.
 */
using UnityEngine;
using Prime31;

namespace leash.core.iap
{
	public class IAPInitializedEvent : ZGameEvent
	{
	}
}
