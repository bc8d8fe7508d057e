using System;
using System.Collections.Generic;

/// <summary>
/// One reward chest of a map: where it is, what it gives and what it needs.
/// </summary>
[Serializable]
public class MapRewardInfo
{
	public MapRewardType m_Type;
	public int m_LevelIndex;
	public int m_RewardIndex;
	public bool m_IsFromDefeatingSnowball;
	public List<RewardItem> m_Rewards = new List<RewardItem>();
	public List<MapRewardRequirement> m_AdditionalRequirements = new List<MapRewardRequirement>();
}
