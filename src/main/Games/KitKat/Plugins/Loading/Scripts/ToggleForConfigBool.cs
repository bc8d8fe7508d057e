/*
 * In Start, reads the boolean config key m_ConfigKey once, with m_DefaultValue as the default.
 * Each listed object is activated when its m_Value equals that value and deactivated otherwise, so
 * entries with opposite values exclude each other.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToggleForConfigBool : MonoBehaviour
{
	[System.Serializable]
	public class ObjectInfo
	{
		public GameObject m_Object;
		public bool m_Value;
	};

	public bool m_DefaultValue;
	public string m_ConfigKey = string.Empty;

	public List<ObjectInfo> m_MutualExclusionObjectInfoList = new List<ObjectInfo>();

	private void Start()
	{
		bool configValue = Config.getValue(m_ConfigKey, m_DefaultValue);
		foreach(ObjectInfo info in m_MutualExclusionObjectInfoList)
		{
			bool enabled = (info.m_Value == configValue);
			info.m_Object.SetActive(enabled);
		}
	}
}
