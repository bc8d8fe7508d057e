/*
 * Trigger timing, either on Enter or at a normalized time.
 */
namespace leash.game.effects
{
	public enum TimeTrigger {
		Enter,
		NormalizedTime,
	}
}
