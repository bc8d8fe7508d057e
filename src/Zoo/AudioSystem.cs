/// <summary>
/// The audio of the board's presentations (AudioLib), on the game's audio manager.
/// </summary>
public class AudioSystem : Singleton<AudioSystem>
{
	private readonly AudioLib m_AudioLib = new AudioLib();

	public AudioLib audioLib
	{
		get { return m_AudioLib; }
	}
}
