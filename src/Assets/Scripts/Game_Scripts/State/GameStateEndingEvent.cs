/*
 * Event announcing that the given game state is ending.
 */
namespace leash.game.state {
  public class GameStateEndingEvent : ZGameEvent {
    public eStates ending {get; private set;}

    public GameStateEndingEvent(eStates eEnding) : base("GameStateEndingEvent") {
      this.ending = eEnding;
    }
  }
}
