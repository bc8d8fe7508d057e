/// <summary>
/// Called when linking (or re-linking) a social account on the game server has finished.
/// </summary>
public delegate void LinkSocialAccountCallback(ref LinkSocialAccountResult result);
