/*
 * Event with no data; raising it is the whole signal.
 */
using UnityEngine;

public class RemainingMovesBannerEvent : ZGameEvent
{
	public RemainingMovesBannerEvent() {}
}
