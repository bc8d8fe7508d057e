/*
 * Event naming a game state; constructing it resets Unity's time scale to 1 unless the debug
 * persistent-time-scale switch is on.
 */
namespace leash.game.state {
  public class GameStateEvent : ZGameEvent {
    public eStates state {get; private set;}

    public GameStateEvent(eStates eState) : base("GameStateEvent") {
      this.state = eState;

      bool persistantTimeScale = DebugMenu.GetBool("Time/Persistant Time Scale", false);
      if (!persistantTimeScale) {
        UnityEngine.Time.timeScale = 1F;
      }
    }
  }
}
