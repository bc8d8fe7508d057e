/*
 * Game event carrying the new screen orientation; the event's name string is passed to the base
 * constructor.
 */
using UnityEngine;

namespace leash.game
{
    public class ScreenOrientationChangeEvent : ZGameEvent
    {
        public ScreenOrientation m_orientation;

        public ScreenOrientationChangeEvent(ScreenOrientation orientation)
            : base("ScreenOrientationChangeEvent")
        {
            this.m_orientation = orientation;
        }
    }
}
