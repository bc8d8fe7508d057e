/// <summary>
/// Raised when the player's game state has been loaded from the server.
/// </summary>
public class GameStateLoadedSuccessEvent : ZGameEvent
{
}
