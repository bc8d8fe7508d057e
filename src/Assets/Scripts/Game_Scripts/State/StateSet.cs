/*
 * Immutable pair of a game state and the state to fall back to.
 */
namespace leash.game.state {
  internal struct StateSet {
    public eStates state {get; private set;}
    public eStates fallback {get; private set;}

    public StateSet(eStates newState, eStates fallBackState) {
      state = newState;
      fallback = fallBackState;
    }
  }
}
