namespace leash.game.loadingscreen
{
	/// <summary>
	/// Raised while a state loads behind the loading screen. Listeners that still have work to do
	/// set processing until it is done; the raiser waits for it.
	/// </summary>
	public class GameLoadingScreenEvent : ZGameEvent
	{
		public float percent { get; private set; }

		public bool processing { get; set; }

		public GameLoadingScreenEvent(float fPercent)
		{
			percent = fPercent;
			processing = false;
		}
	}
}
