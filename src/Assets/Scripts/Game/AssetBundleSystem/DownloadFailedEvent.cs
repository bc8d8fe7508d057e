/// <summary>
/// Raised when a download fails.
/// </summary>
public class DownloadFailedEvent : ZGameEvent
{
	public DLCCache.DownloadEntry m_DownloadEntry;

	public DownloadFailedEvent(DLCCache.DownloadEntry downloadEntry)
	{
		m_DownloadEntry = downloadEntry;
	}
}
