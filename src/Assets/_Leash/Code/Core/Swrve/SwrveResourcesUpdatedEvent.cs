/// <summary>
/// Raised when the Swrve user resources (A/B test values) have been updated.
/// </summary>
public class SwrveResourcesUpdatedEvent : ZGameEvent
{
}
