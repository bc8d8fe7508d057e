/*
 * Game event with no data announcing that the loaded level set changed.
 */
namespace leash.game.events
{
    public class LoadedLevelSetChanged : ZGameEvent
    {
        public LoadedLevelSetChanged()
        {
        }
    }
}
