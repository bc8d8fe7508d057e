namespace leash.game.effects
{
	public enum TimeTrigger {
		OnStart,
		NormalizedTime,
	}
}
