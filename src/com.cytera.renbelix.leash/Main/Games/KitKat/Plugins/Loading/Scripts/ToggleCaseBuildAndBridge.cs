/*
 * Builds m_PrefabToBuild, under m_ParentForObject through Prefabber or through UIPrefabber when no
 * parent is set. It then passes m_ControllerToBridge to the new root object's ToggleGroupsBridge,
 * if it has one, and ends at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ToggleCaseBuildAndBridge : ToggleGroups.ToggleSpecialCase
{
	public GameObject m_PrefabToBuild;
	public Transform m_ParentForObject;
	public ToggleGroups m_ControllerToBridge;

	public override IEnumerator Execute()
	{
		GameObject go = null;
		if(m_ParentForObject != null)
		{
			go = Prefabber.Build(m_PrefabToBuild, m_ParentForObject, true);
		}
		else
		{
			go = UIPrefabber.Build(m_PrefabToBuild, null);
		}
		ToggleGroupsBridge bridge = go.GetComponent<ToggleGroupsBridge>();
		if(bridge != null)
		{
			bridge.SetController(m_ControllerToBridge);
		}
		yield break;
	}
};
