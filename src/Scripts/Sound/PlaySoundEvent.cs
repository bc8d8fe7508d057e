/// <summary>
/// Asks the game audio to play a sound effect by name.
/// </summary>
public class PlaySoundEvent : ZGameEvent
{
	public string soundName;

	public PlaySoundEvent(string sSoundName)
	{
		soundName = sSoundName;
	}
}
