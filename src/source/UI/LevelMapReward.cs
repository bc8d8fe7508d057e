using System;
using System.Collections.Generic;

/// <summary>
/// The reward chests placed after a level of the saga map (m_Level counts levels from one).
/// </summary>
[Serializable]
public class LevelMapReward
{
	public int m_Level;
	public bool m_RequiresLevelComplete;
	public List<MapRewardInfo> m_RewardInfos = new List<MapRewardInfo>();
}
