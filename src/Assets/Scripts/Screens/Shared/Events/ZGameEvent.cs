/// <summary>
/// Game event that pairs a banner show/hide flag with a location, both taken from the constructor
/// arguments.
/// </summary>
public class BannerAdEvent : ZGameEvent
{
    public bool Showing;
    public BannerAdLocation Location;
    public BannerAdEvent(bool show, BannerAdLocation loc)
    {
        Showing = show;
        Location = loc;
    }
}
