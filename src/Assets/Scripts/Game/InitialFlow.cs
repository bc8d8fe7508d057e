/*
 * At start, logs a load analytics event, applies the test startup level, then requests a move from
 * the configured startup stage to title.
 */
using UnityEngine;
using leash.game.state;

public class InitialFlow : MonoBehaviour
{
    void Start()
    {
        AnalyticsService.LogEvent_GameLoadFunnel(Time.realtimeSinceStartup, "Load Start");
        
        TestSetup.ApplyStartupLevel();
        eStates lastState = TestSetup.get.m_StartupStageIndex;
        ZEventSystem.Raise( new GameRequestStateEvent( lastState, eStates.title ) );
    }
}
