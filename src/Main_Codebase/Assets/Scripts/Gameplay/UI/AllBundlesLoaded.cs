/// <summary>
/// Raised when every asset bundle the game needs is loaded.
/// </summary>
public class AllBundlesLoaded : ZGameEvent
{
}
