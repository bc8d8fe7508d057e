/*
 * Lists performance tiers from VERYLOW up to HIGH, with UNKNOWN last as value 4.
 */
namespace leash.core.config.model
{
	public enum TargetPerformance
	{
		VERYLOW,
		LOW,
		MED,
		HIGH,
		UNKNOWN
	}
}
