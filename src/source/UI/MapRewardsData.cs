/*
 * Converts app config into the reward lists that MapRewards indexes. One list holds
 * chapter-specific end-chapter rewards, each with its chapter number, disabled flag and per-slot
 * items and requirements. The other holds default end-chapter slots. Each Create method converts
 * its config entry to definition variants and maps each variant through a lambda into runtime
 * objects. When a config entry is null, the method leaves its list unchanged, so the serialized or
 * previously built values stay in use.
 */
using leash.core.config;
using leash.core.config.model;
using leash.core.logging;
using leash.core.network;
using leash.core.subsystems;
using UnityEngine;
using System.Collections.Generic;

namespace leash.game
{

public class MapRewardsData : MonoBehaviour
{
	/* Spawned at end of every chapter */
	public List<EndChapterReward> m_SpecificEndChapterRewardList;
	/// <summary>
	/// Indexed by reward slot: MapRewards uses entry i for slot i on any chapter's last level,
	/// unless that chapter has its own slot i.
	/// </summary>
	public List<MapRewardInfo> m_DefaultEndChapterReward;

	/* Spawned per level */
	public List<LevelMapReward> m_LevelMapRewardList;

	public void CreateSpecificEndChapterRewards()
	{
		var postedMapRewards = GAEHelper.AppConfig.endChapterRewards;
		if (postedMapRewards != null)
		{
			m_SpecificEndChapterRewardList = new List<EndChapterReward>();

			var definitionVariantList = ConfigUtilities.ConvertToVariants(postedMapRewards);

			System.Func<IDefinitionVariant, EndChapterReward> processor = (definitionVariant) =>
			{
				// Each variant is cast to the chapter definition type before its fields are
				// copied.
				var mapRewardDefinition = (MapRewardDefinition)definitionVariant;

				var mapReward = new EndChapterReward();

				// Chapter numbers stay one-based as in config; MapRewards looks them up with
				// ChapterIndex + 1.
				mapReward.m_Chapter = mapRewardDefinition.chapter;
				mapReward.isDisabled = mapRewardDefinition.isDisabled;

				mapReward.m_RewardInfos = new List<MapRewardInfo>();

				foreach (var rewardInfoDefinition in mapRewardDefinition.rewardInfos)
				{
					var rewardInfo = new MapRewardInfo();

					rewardInfo.m_Rewards = new List<RewardItem>();
					foreach (var rewardItem in rewardInfoDefinition.rewardItemIds)
					{
						rewardInfo.m_Rewards.Add(new RewardItem(rewardItem));
					}

					rewardInfo.m_AdditionalRequirements = new List<MapRewardRequirement>();
	                foreach (var requirement in rewardInfoDefinition.requirements)
	                {
	                    rewardInfo.m_AdditionalRequirements.Add(new MapRewardRequirement(requirement));
	                }

					mapReward.m_RewardInfos.Add(rewardInfo);
				}

				return mapReward;
			};

			// Replaces the list wholesale with the processed results, so chapters missing from the
			// new config drop out.
			m_SpecificEndChapterRewardList = ConfigUtilities.ProcessDefinitionVariants(definitionVariantList, processor);
		}
	}

	public void CreateDefaultEndChapterRewards()
	{
		var postedDefaultRewards = GAEHelper.AppConfig.defaultEndChapterRewards;
		if (postedDefaultRewards != null)
		{
			var definitionVariantList = ConfigUtilities.ConvertToVariants(postedDefaultRewards);

			System.Func<IDefinitionVariant, MapRewardInfo> processor = (definitionVariant) =>
			{
				// Each variant here describes one slot, so the list order defines the slot
				// indexes.
				var mapRewardInfo = (MapRewardInfoDefinition)definitionVariant;

				var rewardInfo = new MapRewardInfo();

				rewardInfo.m_Rewards = new List<RewardItem>();
				foreach (var rewardItem in mapRewardInfo.rewardItemIds)
				{
					rewardInfo.m_Rewards.Add(new RewardItem(rewardItem));
				}

				rewardInfo.m_AdditionalRequirements = new List<MapRewardRequirement>();
				foreach (var requirement in mapRewardInfo.requirements)
				{
					rewardInfo.m_AdditionalRequirements.Add(new MapRewardRequirement(requirement));
				}

				return rewardInfo;
			};

			m_DefaultEndChapterReward = ConfigUtilities.ProcessDefinitionVariants(definitionVariantList, processor);
		}
	}
}
}
