using System.Collections.Generic;

/// <summary>
/// Names the game shares with its Upsight content. HudButtonMilestones are the billboard scopes behind the
/// map HUD's promo button: their milestone is recorded at start, and again when one is dismissed, so that
/// content for the button is ready.
/// </summary>
public static class UpsightConstants
{
	public static readonly List<string> HudButtonMilestones = new List<string>
	{
		"ie_promo",
		"ie_promo_default"
	};
}
