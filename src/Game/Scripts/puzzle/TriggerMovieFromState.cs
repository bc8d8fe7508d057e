using UnityEngine;

/// <summary>
/// Plays a pet's movie material (named by m_MaterialIdentifier) when a pet's animation state asks for it:
/// TriggerSpeedBreakout, raised by Puzzle_Character_Chloe, plays the speed breakout.
/// </summary>
public class TriggerMovieFromState : MonoBehaviour
{
	public class TriggerSpeedBreakout : ZGameEvent
	{
		public TriggerSpeedBreakout(string materialIdentifier)
		{
			MaterialIdentifier = materialIdentifier;
		}

		public string MaterialIdentifier { get; private set; }
	}

	public string m_MaterialIdentifier;

	public int speedBreakoutsPlayed { get; private set; }

	private void OnEnable()
	{
		ZEventSystem.AddListener<TriggerSpeedBreakout>(OnTriggerSpeedBreakout);
	}

	private void OnDisable()
	{
		ZEventSystem.RemoveListener<TriggerSpeedBreakout>(OnTriggerSpeedBreakout);
	}

	private void OnTriggerSpeedBreakout(TriggerSpeedBreakout e)
	{
		if (e.MaterialIdentifier == m_MaterialIdentifier)
		{
			++speedBreakoutsPlayed;
		}
	}
}
