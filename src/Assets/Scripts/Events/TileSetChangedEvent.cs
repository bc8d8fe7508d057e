/*
 * Game event carrying the index of the tile set that was switched to.
 */
namespace leash.game.events
{
    public class TileSetChangedEvent : ZGameEvent
    {
        public TileSetChangedEvent(int newSet)
        {
            SetIndex = newSet;
        }

        public int SetIndex
        {
            get;
            private set;
        }
    }
}
