/*
 * Event marking the start of a transition, naming the state being left and the state coming next.
 */
namespace leash.game.state {
  public class GameStateBeginTransitionEvent : ZGameEvent {
    public eStates ending {get; private set;}
    public eStates next {get; private set;}

    public GameStateBeginTransitionEvent(eStates eEnding, eStates eNext) : base("GameStateBeginTransition") {
      this.ending = eEnding;
      this.next = eNext;
    }
  }
}
