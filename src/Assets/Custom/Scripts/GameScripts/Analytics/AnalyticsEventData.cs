/// <summary>
/// Holds one custom tracking event as a flat string dictionary. The fixed type name goes in
/// m_sEventType and the event's own type goes under 'eventType'. Each Add appends a
/// keyTypeNN/keyValueNN pair numbered from 01, so the third Add writes keyType03 and keyValue03.
/// Null strings are stored as empty strings.
/// </summary>
public class AnalyticsEventData
{ 
    public AnalyticsEventData(string sEventType)
    {
        m_sEventType = "SYNERGYTRACKING::CUSTOM";
        m_oDataDictionary = new System.Collections.Generic.Dictionary<string,string>();
        m_oDataDictionary.Add("eventType", sEventType == null ? string.Empty : sEventType);
        m_nNumValues = 1;
    }

    public void Add(SynergyTrackingEventKey eType, string sValue)
    {
        string sKeyType = "keyType" + m_nNumValues.ToString("D2");
        string sKeyValue = "keyValue" + m_nNumValues.ToString("D2");

        m_oDataDictionary.Add(sKeyType, eType.ToString());
        m_oDataDictionary.Add(sKeyValue, sValue == null ? string.Empty : sValue);
        m_nNumValues++;
    }

    private int m_nNumValues;
    public System.Collections.Generic.Dictionary<string, string> m_oDataDictionary { get; private set; }
    public string m_sEventType { get; private set; }
}
