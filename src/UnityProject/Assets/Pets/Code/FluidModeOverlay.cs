/*
 * Groups reward items with a message. unusable is true only when the set has items and none of
 * them is allowed, so an empty set counts as usable.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class RewardSet
{
	public string m_RewardMsg;
	public List<RewardItem> m_RewardItems;

	public RewardSet( List<RewardItem> rewardItems, string sMsg = "" )
	{
		m_RewardItems = rewardItems;
		m_RewardMsg = sMsg;
	}

	public IEnumerable<RewardItem> allowedItems { get { return m_RewardItems.Where(ri => ri.IsAllowed); } }

	public bool unusable { get { return (m_RewardItems.Count > 0 && !allowedItems.Any()); } }
}
