using System.Collections;
using UnityEngine;

/// <summary>
/// Put on a GameObject by ZDestroy.Destroy with a delay: after that many seconds of game time (or of real time,
/// for ZDestroy.Flags.RealTimeDelay) it destroys its GameObject through ZDestroy.
/// </summary>
public class TimedDestroy : MonoBehaviour
{
	public IEnumerator crDestroyGameTime(float fDelay)
	{
		yield return new WaitForSeconds(fDelay);
		ZDestroy.Destroy(gameObject);
	}

	public IEnumerator crDestroyRealTime(float fDelay)
	{
		yield return new WaitForSecondsRealtime(fDelay);
		ZDestroy.Destroy(gameObject);
	}
}
