/// <summary>
/// Raised when the Upsight managed variables have been updated.
/// </summary>
public class ManagedVariablesUpdateEvent : ZGameEvent
{
}
