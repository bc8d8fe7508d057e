using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// This keeps its GameObject active only if every listed key's bool config value equals m_IsSet. A
/// key that is missing reads as false. An empty list leaves the object active.
/// </summary>
public class ConfigSwitch : MonoBehaviour
{
    [System.Serializable]
    public class ConfigSet
    {
        public string m_Key;
        public bool m_IsSet;
    }
    
    public List<ConfigSet> m_KeyValuePairs;

    private void Awake()
    {
        bool shouldEnable = true;
        
        // go through and check all of the pairs
        for (int i = 0; i < m_KeyValuePairs.Count; i++)
        {
            // get a key value
            ConfigSet temp = m_KeyValuePairs[i];
            
            // get the config value
            bool tempValue = Config.getValue(temp.m_Key, false);

            // check if the config value matches the value
            if (tempValue != temp.m_IsSet)
            {
                shouldEnable = false;
                break;                    
            }
        }
        
        // The check runs once, in Awake, so later config changes do not toggle the object.
        gameObject.SetActive(shouldEnable);
    }
}
