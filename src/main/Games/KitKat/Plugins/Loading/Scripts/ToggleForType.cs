/*
 * Changes nothing until SetSpecifiedType is called. That call activates only the listed objects
 * whose m_Type equals the given type, deactivates the rest and returns the active object. When
 * nothing matches, the first entry with an empty type is activated and returned; an empty
 * requested type already matches those entries in the first pass.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToggleForType : MonoBehaviour
{
	[System.Serializable]
	public class ObjectInfo
	{
		public GameObject m_Object;
		public string m_Type;
	};

	public List<ObjectInfo> m_MutualExclusionObjectInfoList = new List<ObjectInfo>();

	private string m_SpecifiedType = string.Empty;

	public GameObject SetSpecifiedType(string sType)
	{
		m_SpecifiedType = sType;
		return SetupForSpecifiedType();
	}
	
	private GameObject SetupForSpecifiedType()
	{	
		bool matched = false;
		GameObject matchedGO = null;
		foreach(ObjectInfo info in m_MutualExclusionObjectInfoList)
		{
			bool enabled = (info.m_Type == m_SpecifiedType);
			info.m_Object.SetActive(enabled);
			if(enabled)
			{
				// With several matches, the last one in the list is returned.
				matchedGO = info.m_Object;
				matched = true;
			}
		}
		if(!matched)
		{
			foreach(ObjectInfo info in m_MutualExclusionObjectInfoList)
			{
				if(info.m_Type == string.Empty)
				{
					info.m_Object.SetActive(true);
					matched = true;
					matchedGO = info.m_Object;
					break;
				}
			}
		}
		return matchedGO;
	}
}
