/*
 * In Start, activates the listed objects whose m_EnabledForWebplayer is false and deactivates
 * those where it is true, because the value compared against is fixed at false.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToggleForWebplayer : MonoBehaviour
{
	[System.Serializable]
	public class ObjectInfo
	{
		public GameObject m_Object;
		public bool m_EnabledForWebplayer;
	};

	public List<ObjectInfo> m_MutualExclusionObjectInfoList = new List<ObjectInfo>();

	private void Start()
	{
		bool matchedEditor = false;
		foreach(var info in m_MutualExclusionObjectInfoList)
		{
			bool enabled = (info.m_EnabledForWebplayer == matchedEditor);
			info.m_Object.SetActive(enabled);
		}
	}
}
