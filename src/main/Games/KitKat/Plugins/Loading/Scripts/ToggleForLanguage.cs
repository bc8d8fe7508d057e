/*
 * In Start, activates only the listed objects whose m_LanguageCode equals the current localization
 * language and deactivates the others. If none matches, the first entry with an empty code and a
 * set object is activated as a fallback. When the localization subsystem is missing, nothing is
 * deactivated and only that fallback runs.
 */
using UnityEngine;
using System.Collections.Generic;
using leash.core;
using leash.core.subsystems;
using leash.game.localization;

public class ToggleForLanguage : MonoBehaviour
{
	[System.Serializable]
	public class ObjectInfo
	{
		public GameObject m_Object;
		public string m_LanguageCode;
	};

	public List<ObjectInfo> m_MutualExclusionObjectInfoList = new List<ObjectInfo>();

	private void Start()
	{
		bool matchedALanguage = false;
		IPetsLocalization petsLoc = SubsystemContainerSingleton<GameSystems>.Get<IPetsLocalization>();
		if(petsLoc != null)
		{
			foreach(ObjectInfo info in m_MutualExclusionObjectInfoList)
			{
				bool enabled = (info.m_LanguageCode == petsLoc.CurrentLanguageCode);
				if(info.m_Object != null)
				{
					info.m_Object.SetActive(enabled);
				}
				if(enabled)
				{
					matchedALanguage = true;
				}
			}
		}
		if(!matchedALanguage)
		{
			foreach(ObjectInfo info in m_MutualExclusionObjectInfoList)
			{
				if(info.m_LanguageCode == string.Empty && info.m_Object != null)
				{
					info.m_Object.SetActive(true);
					matchedALanguage = true;
					break;
				}
			}
		}
	}
}
