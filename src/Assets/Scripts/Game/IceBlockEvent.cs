/// <summary>
/// Raised by IceBlock for each hit, destruction start and bird entry, carrying the block and the
/// action.
/// </summary>
public class IceBlockEvent : ZGameEvent
{
    public enum eActions
    {
        hit,
        destroyed,
        birdEnter,
        birdWithPowerupEnter
    }

    public IceBlock iceBlock { get; private set; }

    public eActions action { get; private set; }

    public IceBlockEvent( IceBlock ib, eActions a)
    {
        iceBlock = ib;
        action = a;
    }
}
