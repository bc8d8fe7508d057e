/*
 * Event asking to switch to a game state, with a fallback state that defaults to the map.
 */
namespace leash.game.state {
  public class GameRequestStateEvent : ZGameEvent {
    public eStates requestState {get; private set;}
    public eStates fallback {get; private set;}

    public GameRequestStateEvent(eStates eState, eStates fallbackState = eStates.map) : base("GameRequestStateEvent") {
      this.requestState = eState;
      this.fallback = fallbackState;
    }
  }
}
