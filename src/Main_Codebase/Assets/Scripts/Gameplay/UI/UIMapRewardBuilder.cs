/*
 * Spawns a treasure chest prefab under this object, replacing any earlier one, and points its
 * reward at the level before m_Level.
 */
using UnityEngine;

public class UIMapRewardBuilder : MonoBehaviour, IMapRewardBuilder {

	int m_Level = 0;
	GameObject m_Chest = null;

	void Start() {
		// Needs SetRewardLevel first; with m_Level still 0 the level index passed is -1.
		BuildMapReward(MapRewards.getFirstUncollectedRewardIndex(m_Level-1));
	}

	public void SetRewardLevel(int level) {
		m_Level = level;
	}

	public void BuildMapReward(int rewardIndex) {
		if(m_Chest != null) {
			ZDestroy.Destroy(m_Chest);
		}
		m_Chest = Prefabber.Build(UIManager.Get.m_TreasureChest, transform, true);
		UIMapReward reward = m_Chest.GetComponentInChildren<UIMapReward>();
		if(reward != null) {
			reward.setup(MapRewardType.SagaMap, m_Level-1, rewardIndex, this);
		}
	}
};
