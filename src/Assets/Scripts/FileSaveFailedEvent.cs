/// <summary>
/// Raised when a downloaded or saved file could not be written.
/// </summary>
public class FileSaveFailedEvent : ZGameEvent
{
	private const int kDiskFullHresult = 112;

	public DLCCache.DownloadEntry m_DownloadEntry;
	public int m_Hresult;
	public bool m_IsFatal;

	public FileSaveFailedEvent(DLCCache.DownloadEntry downloadEntry, int hresult, bool bIsFatal)
	{
		m_DownloadEntry = downloadEntry;
		m_Hresult = hresult;
		m_IsFatal = bIsFatal;
	}

	public bool IsOutOfStorage
	{
		get { return m_Hresult == kDiskFullHresult; }
	}
}
