/*
 * Event announcing whether the conveyor belt is moving or has stopped.
 */
using UnityEngine;

public class ConveyorBeltEvent : ZGameEvent
{
    public ConveyorBeltEvent(bool bMoving)
    {
        moving = bMoving;
    }

    public bool moving { get; private set; }
}
