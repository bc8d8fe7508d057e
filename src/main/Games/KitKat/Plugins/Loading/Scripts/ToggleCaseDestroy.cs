/*
 * Destroys m_ObjectToDestroy through ZDestroy with zero delay and finishes the special case at
 * once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ToggleCaseDestroy : ToggleGroups.ToggleSpecialCase
{
	public GameObject m_ObjectToDestroy;

	public override IEnumerator Execute()
	{
		ZDestroy.Destroy(m_ObjectToDestroy, 0);
		yield break;
	}
};
