/// <summary>
/// A played sound effect: virtualized when it could not be heard (no audio manager, or the sound effects muted).
/// </summary>
public class AudioTaskHandle
{
	public AudioTaskHandle(string sfxId, bool bVirtualized)
	{
		sfx = sfxId;
		virtualized = bVirtualized;
	}

	public string sfx { get; private set; }

	public bool virtualized { get; private set; }
}
