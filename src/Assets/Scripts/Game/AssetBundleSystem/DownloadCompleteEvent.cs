/// <summary>
/// Raised when a download finishes (its entry holds the final state).
/// </summary>
public class DownloadCompleteEvent : ZGameEvent
{
	public DLCCache.DownloadEntry m_DownloadEntry;

	public DownloadCompleteEvent(DLCCache.DownloadEntry downloadEntry)
	{
		m_DownloadEntry = downloadEntry;
	}
}
