/// <summary>
/// Raised when a download needs the network and none is available.
/// </summary>
public class NetworkNotAvailableEvent : ZGameEvent
{
	public bool m_UseCellularNetwork;

	public NetworkNotAvailableEvent(bool bUseCellularNetwork)
	{
		m_UseCellularNetwork = bUseCellularNetwork;
	}
}
