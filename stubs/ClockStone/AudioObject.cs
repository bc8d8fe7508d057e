// Stand-in for ClockStone Audio Toolkit's AudioObject (plain: one playing audio item; plays nothing, holds its id, volume, pitch and play state).
public class AudioObject
{
	private bool m_Playing;
	private bool m_Paused;

	internal AudioObject(string audioID, float volume, bool isMusic)
	{
		this.audioID = audioID;
		this.volume = volume;
		this.isMusic = isMusic;
		pitch = 1f;
		m_Playing = true;
	}

	public string audioID { get; private set; }

	public float volume { get; set; }

	public float pitch { get; set; }

	// The stand-in's clips are blank placeholders of no length.
	public float clipLength
	{
		get { return 0f; }
	}

	public bool isMusic { get; private set; }

	public bool IsPlaying()
	{
		return m_Playing;
	}

	public bool IsPaused()
	{
		return m_Playing && m_Paused;
	}

	internal void SetPaused(bool paused)
	{
		m_Paused = paused;
	}

	internal void SetStopped()
	{
		m_Playing = false;
		m_Paused = false;
	}
}
