/*
 * Deactivates its own GameObject delay seconds after Start. Start runs once, so re-enabling the
 * object schedules no second disable.
 */
using UnityEngine;
using System.Collections;

public class FxDisableAfterDelay : MonoBehaviour
{
    public float delay = 0.0f;
    
    void Start()
    {
        StartCoroutine(WaitForRandTime());
    }

    IEnumerator WaitForRandTime()
    {
        yield return new WaitForSeconds(delay);

        gameObject.SetActive(false);
    }
    
}
