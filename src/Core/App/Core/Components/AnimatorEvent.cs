using UnityEngine;

/// <summary>
/// Raised by an AnimatorEventListener when an animation event fires.
/// </summary>
public class AnimatorEvent : ZGameEvent
{
	public string animatorEvent;
	public GameObject gameObject;

	public AnimatorEvent(string sEvent, GameObject go)
	{
		animatorEvent = sEvent;
		gameObject = go;
	}
}
