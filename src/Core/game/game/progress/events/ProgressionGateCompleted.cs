namespace leash.game.progress
{
	/// <summary>
	/// Event for completing progression gates
	/// </summary>
	public class ProgressionGateCompleted : ZGameEvent
	{
	}
}
