using leash.core.logging;

/// <summary>
/// The feedback shown to the player at moments of the game (the end of a level round); it keeps the last
/// feedback it was asked to show.
/// </summary>
public static class FeedbackUI
{
	public enum EFeedbackTypes
	{
		None,
		LevelSuccess
	}

	private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.UI, "FeedbackUI");

	public static EFeedbackTypes lastShown { get; private set; }

	public static void Show(EFeedbackTypes eType)
	{
		lastShown = eType;
		s_Log.Info("Show", "Feedback: {0}", eType);
	}
}
