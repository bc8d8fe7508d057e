using UnityEngine;
using System.Collections;

/// <summary>
/// Enables the Animator after initalDelay plus a random 0 to 1 second, so the Animator should start
/// disabled.
/// </summary>
public class FxAnimationRandStart : MonoBehaviour
{
    //
    // Instance Data Members
    //  
    public float initalDelay = 0.0f;

    //
    // MonoBehaviour Overrides
    //    

    void Start()
    {
        StartCoroutine(WaitForRandTime());
    }

    IEnumerator WaitForRandTime()
    {
        // Initial delay
        yield return new WaitForSeconds(initalDelay);

        // rand delay up to one second
        float wait = Random.Range(0.0f, 1.0f);

        yield return new WaitForSeconds(wait);

        // Without an Animator the waits end with no effect.
        if (GetComponent<Animator>() != null)
        {
            GetComponent<Animator>().enabled = true;
        }
    }
}
