/// <summary>
/// Raised when the player's session is authenticated with the game server.
/// </summary>
public class AuthenticationSuccessEvent : ZGameEvent
{
}
