/*
 * Switches between two sets of objects by reward index: index 0 shows only the first set, 1 shows
 * only the second, and any other value hides both. Null arrays are skipped.
 */
using UnityEngine;

public class UITreasureLevels : MonoBehaviour
{
	public GameObject[] m_Level1Objects;
	public GameObject[] m_Level2Objects;

	public void Init(int rewardIndex)
	{
		if (this.m_Level1Objects != null)
		{
			for (int i = 0; i < this.m_Level1Objects.Length; i++)
			{
				UIGlobal.setActiveSafe(this.m_Level1Objects[i], rewardIndex == 0);
			}
		}
		if (this.m_Level2Objects != null)
		{
			for (int j = 0; j < this.m_Level2Objects.Length; j++)
			{
				UIGlobal.setActiveSafe(this.m_Level2Objects[j], rewardIndex == 1);
			}
		}
	}
}
