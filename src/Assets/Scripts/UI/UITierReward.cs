/*
 * Shows one reward tier as a row. A collected tier shows only its collected root and leaves the
 * labels and slots untouched. An uncollected tier shows its 1-based tier number, the carrots it
 * needs and up to one reward per slot.
 */
using leash.core.localization.ui;

public class UITierReward : UnityEngine.MonoBehaviour
{
	public UnityEngine.GameObject m_CollectedRoot;
	public UnityEngine.GameObject m_UncollectedRoot;
	public UIRewardDisplay[] m_RewardObjects;
	public TMPro_LocalizedLabel m_TierText;
	public TMPro_LocalizedLabel m_TierNumber;
	public TMPro_LocalizedLabel m_CarrotNumber;

	public void Setup(int tier, int carrotsRequired, string[] rewards, bool collected)
	{
		if (collected)
		{
			UIGlobal.setActiveSafe(m_CollectedRoot, true);
			UIGlobal.setActiveSafe(m_UncollectedRoot, false);
		}
		else
		{
			UIGlobal.setActiveSafe(m_CollectedRoot, false);
			UIGlobal.setActiveSafe(m_UncollectedRoot, true);
			m_CarrotNumber.text = carrotsRequired.ToString();
			m_TierNumber.text = (tier + 1).ToString();

			int i;
			// Fills min(rewards, slots) entries, then the second loop hides the rest. For example,
			// 3 rewards and 5 slots shows slots 0 to 2 and hides slots 3 and 4. Rewards beyond the
			// slot count are dropped.
			for (i = 0; i < rewards.Length && i < m_RewardObjects.Length; ++i)
			{
				m_RewardObjects[i].gameObject.SetActive(true);
				m_RewardObjects[i].Setup(rewards[i]);
			}
			for ( ; i < m_RewardObjects.Length; ++i)
			{
				m_RewardObjects[i].gameObject.SetActive(false);
			}
		}
	}
}
