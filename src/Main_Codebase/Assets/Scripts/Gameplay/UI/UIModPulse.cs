/*
 * Replays this object's Animation after random waits between minWait and maxWait seconds, looping
 * without end.
 */
using UnityEngine;
using System.Collections;

public class UIModPulse : MonoBehaviour {

	public float minWait = 3f;
	public float maxWait = 10f;

	// Use this for initialization
	void Start () {
		StartCoroutine(crRandomPulse());
	}

	IEnumerator crRandomPulse() {
		Animation anim = GetComponent<Animation>();
		// Without an Animation the coroutine ends at once.
		if(anim == null) {
			yield break;
		}

		while(true) {
			yield return new WaitForSeconds(Random.Range(minWait, maxWait));
			anim.Play();
		}
	}
}
