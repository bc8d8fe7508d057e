/// <summary>
/// Raised when a file the game needs is not on the device.
/// </summary>
public class FileNotAvailableEvent : ZGameEvent
{
	public DLCCache.DownloadEntry m_DownloadEntry;

	public FileNotAvailableEvent(DLCCache.DownloadEntry downloadEntry)
	{
		m_DownloadEntry = downloadEntry;
	}
}
