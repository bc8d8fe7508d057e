using System;
using System.Collections.Generic;

/// <summary>
/// The reward chests at the end of one chapter (m_Chapter counts chapters from one), from the app config;
/// a disabled one shows no chest.
/// </summary>
[Serializable]
public class EndChapterReward
{
	public int m_Chapter;
	public bool isDisabled;
	public List<MapRewardInfo> m_RewardInfos = new List<MapRewardInfo>();
}
