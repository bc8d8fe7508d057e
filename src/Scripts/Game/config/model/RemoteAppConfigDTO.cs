/*
 * The root object that GAEAppConfigService deserializes from the server, the saved file or the
 * built-in default, then sends in AppConfigLoadedEvent. Of its members, GameConfigManager reads
 * only gameConfigOverrides.
 */
using System;
using System.Collections.Generic;
using leash.game.starterpack;
using leash.game.upsell;

namespace leash.core.config.model
{
    public class RemoteAppConfigDTO
    {
        #region Public Member Fields

		public Int32 logLevel { get; set; }
		public List<String> killSwitches { get; set; }
		/// <summary>
		/// logglyConfig and logFilterInfos are public fields, while most of the members around them
		/// are properties.
		/// </summary>
		public LogglyConfiguration logglyConfig;
		public List<LogFilterInfo> logFilterInfos;
        public String dlcBuildID { get; set; }
        public String host { get; set; }
        public RemoteConfigSettings remoteConfigSettings { get; set; }
        public Dictionary<String, Object> customStuff { get; set; }
        /// <summary>
        /// Each entry adds or replaces the matching key in GameConfigManager's dictionary. Values
        /// are compared with Equals, so after the first load an unchanged value raises no update.
        /// </summary>
        public Dictionary<String, Object> gameConfigOverrides { get; set; }
        public Dictionary<String, Object> appConfigOverrides { get; set; }
        public Dictionary<String, DynamicDifficultyVariant> dynamicDifficultyVariants { get; set; }
        public List<Int32> unlocks { get; set; }
        public List<MtxProduct> mtxProducts { get; set; }
        public List<PurchaseProduct> purchaseProducts { get; set; }
        public List<RubberBandRewardDefinition> rubberBandRewards { get; set; }
        public List<MapRewardInfoDefinition> defaultEndChapterRewards { get; set; }
        public List<MapRewardDefinition> endChapterRewards { get; set; }
        public List<GateConfig> gateConfigs { get; set; }
        public List<LocalNoteConfig> localNoteConfigs { get; set; }
        public List<RewardItemDefinition> rewardItems { get; set; }
		public List<Int32> ddaExcludeList { get; set; }
		public Int32 seededCurrency { get; set; }
        public List<ChaseEventDefinition> chaseEventSettings { get; set; }
        public LeaderboardConfig leaderboardSettings { get; set; }
		public List<StarterPackDTO> starterPacks { get; set; }
		public List<UpsellDefinition> upsells { get; set; }
		public List<FetchRewardTable> fetchRewardTables { get; set; }
		/// <summary>
		/// A single FetchRewards object, unlike the list of dated tables in fetchRewardTables.
		/// </summary>
		public FetchRewards defaultFetchRewards { get; set; }
		public List<OrangeThroneEventOverride> orangeThroneEventOverrides { get; set; }

		#endregion
    }
}
