/// <summary>
/// A ZGameEvent carrying one product identifier string, set once by the constructor.
/// </summary>
public class StarterPackBoughtEvent : ZGameEvent{
	public string m_sStarterPackProductIdentifier;

	public StarterPackBoughtEvent(string sStarterPackProductIdentifier){
		m_sStarterPackProductIdentifier = sStarterPackProductIdentifier;
	}
}
