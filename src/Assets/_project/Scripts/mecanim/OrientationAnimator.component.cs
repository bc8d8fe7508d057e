/*
 * At start, plays PortraitClip by name on the required Animation component when the screen is
 * portrait or upside-down portrait, and LandscapeClip for any other orientation.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class OrientationAnimator : MonoBehaviour
{
	public AnimationClip PortraitClip;
	public AnimationClip LandscapeClip;
	
	// Use this for initialization
	void Start ()
	{
		Animation anim = GetComponent<Animation>();

		if(anim != null)
		{		
			ScreenOrientation orientation = Screen.orientation;
			if(orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.PortraitUpsideDown)
			{
				anim.Play(PortraitClip.name);
			}
			else
			{
				anim.Play(LandscapeClip.name);
			}
		}
	}
}
