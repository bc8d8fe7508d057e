/*
 * Provides a coroutine that waits a number of real seconds, checking Time.realtimeSinceStartup
 * each frame, so Time.timeScale does not affect the wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class CoroutineUtil
{
    // We can't use WaitForSecondsRealtime because that's unity 5.3
    public static IEnumerator WaitRealtimeSeconds(float waitTime)
    {
        float startTime = Time.realtimeSinceStartup;
        float endTime = startTime + waitTime;
        // A zero or negative waitTime ends the coroutine at once, without yielding a frame.
        while (Time.realtimeSinceStartup < endTime)
        {
            yield return null;
        }
    }
}
