/*
 * Two payload-free ZGameEvent types, one named for debug menu done and one for refresh.
 */
using UnityEngine;
using leash.core.lifecycle;

public class DebugMenuDoneEvent : ZGameEvent
{
}

public class DebugMenuRefreshEvent : ZGameEvent
{
}
