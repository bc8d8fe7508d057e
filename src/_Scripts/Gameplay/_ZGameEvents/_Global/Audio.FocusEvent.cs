/*
 * Game event recording whether focus was gained (true) or lost (false).
 */
using UnityEngine;


namespace Assets.Pets.Scripts
{
	public class AudioFocusEvent : ZGameEvent
	{
		public readonly bool GainedFocus;
		
		public AudioFocusEvent(bool didGainFocus)
	    {
			GainedFocus = didGainFocus;
	    }
	}
}
