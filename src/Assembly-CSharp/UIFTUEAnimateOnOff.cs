/// <summary>
/// An empty ZGameEvent subclass with no data; listeners react to its type alone.
/// </summary>
public class UIFTUEAnimateOnOff : ZGameEvent
{
}
