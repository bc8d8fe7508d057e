/*
 * Declares two empty game event types for the Orange Throne system.
 */
namespace leash.game.progress
{
    public class OrangeThroneSystemInitializedEvent : ZGameEvent
    {   
    }

    public class OrangeThroneNewEventEnteredEvent : ZGameEvent
    {
    }
}
