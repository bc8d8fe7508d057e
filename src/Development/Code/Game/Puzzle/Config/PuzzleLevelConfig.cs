/*
 * Holds serializable puzzle level configuration: a list of chapters and a separate list of test
 * chapters, plus Orange Throne level groups and timed event records. Each chapter holds variants,
 * and each variant holds an ordinary level list and a challenge level list. Every nested type
 * exposes its serialized fields through properties. The list properties return the stored list
 * itself, so a caller that adds or removes items changes the config directly. Clone methods on
 * ChapterVariant, LevelData, OrangeThroneEventData and OrangeThroneRewardTierData give copies
 * whose lists can be edited without touching the configured data; ChapterData,
 * OrangeThroneLevelData and OrangeThroneLevelGroup have no Clone.
 */
using System.Collections.Generic;
using UnityEngine;
using leash.core.config;
using leash.game.resourcemanager;
namespace leash.game.puzzle
{
    public class PuzzleLevelConfig : ConfigAsset<PuzzleLevelConfig>
    {
        /// <summary>
        /// One chapter as a list of variants; the setter swaps the whole list reference rather than
        /// copying items into it.
        /// </summary>
        [System.Serializable]
        public class ChapterData
        {
            [SerializeField]
            private List<ChapterVariant> m_ChapterVariants = new List<ChapterVariant>();
            public List<ChapterVariant> ChapterVariants
            {
                get
                {
                    return m_ChapterVariants;
                }
                set
                {
                    m_ChapterVariants = value;
                }
            }
        }
        /// <summary>
        /// One variant of a chapter, with its display data, map zone and two separate level lists,
        /// which Clone copies independently.
        /// </summary>
        [System.Serializable]
        public class ChapterVariant
        {
            /// <summary>
            /// Stored as a plain int; nothing in this class fixes its unit or range.
            /// </summary>
            [SerializeField]
            private int m_ViralGateUnlockDuration;
            [SerializeField]
            private string m_ChapterName;
            [SerializeField]
            private Sprite m_CharacterIcon;
            [SerializeField]
            private MapZoneConfig.MapZoneType m_MapZoneType;
            [SerializeField]
            private List<LevelData> m_Levels = new List<LevelData>();
            /// <summary>
            /// Kept apart from m_Levels, so ordinary and challenge levels are indexed separately.
            /// </summary>
            [SerializeField]
            private List<LevelData> m_ChallengeLevels = new List<LevelData>();
            public List<LevelData> Levels
            {
                get
                {
                    return m_Levels;
                }
                set
                {
                    m_Levels = value;
                }
            }
            public List<LevelData> ChallengeLevels
            {
                get
                {
                    return m_ChallengeLevels;
                }
                set
                {
                    m_ChallengeLevels = value;
                }
            }
            public int ViralGateUnlockDuration
            {
                get
                {
                    return m_ViralGateUnlockDuration;
                }
                set
                {
                    m_ViralGateUnlockDuration = value;
                }
            }
            public string ChapterName
            {
                get
                {
                    return m_ChapterName;
                }
                set
                {
                    m_ChapterName = value;
                }
            }
            public Sprite CharacterIcon
            {
                get
                {
                    return m_CharacterIcon;
                }
                set
                {
                    m_CharacterIcon = value;
                }
            }
            public MapZoneConfig.MapZoneType ZoneType
            {
                get
                {
                    return m_MapZoneType;
                }
                set
                {
                    m_MapZoneType = value;
                }
            }
            /// <summary>
            /// MemberwiseClone copies every field, so the name, unlock duration, zone type and the
            /// CharacterIcon Sprite reference are shared with this variant, and the Sprite object
            /// itself is not duplicated. The two level lists are then replaced with fresh lists of
            /// cloned LevelData, so edits to the copy's levels do not reach this variant.
            /// </summary>
            public ChapterVariant Clone()
            {
                ChapterVariant newVariant = (ChapterVariant)this.MemberwiseClone();
                newVariant.Levels = CloneLevels(this.Levels);
                newVariant.ChallengeLevels = CloneLevels(this.ChallengeLevels);
                return newVariant;
            }
            /// <summary>
            /// Builds a list with the same capacity and clones each entry in order, so an empty
            /// list gives an empty list; the list and every element must be non-null because Count
            /// and Clone are called on them.
            /// </summary>
            public static List<LevelData> CloneLevels(List<LevelData> levels)
            {
                List<LevelData> clonedLevels = new List<LevelData>(levels.Count);
                for (int i = 0; i < levels.Count; ++i)
                {
                    clonedLevels.Add(levels[i].Clone());
                }
                return clonedLevels;
            }
        }
        /// <summary>
        /// One level's asset references, FTUE data and flags, copied field by field in Clone.
        /// </summary>
        [System.Serializable]
        public class LevelData
        {
            /// <summary>
            /// May be null; Clone keeps a null reference as null instead of rebuilding it.
            /// </summary>
            [SerializeField]
            [WeakAssetReferenceAttribute]
            private WeakAssetReference m_LevelReference;
            [WeakAssetReferenceAttribute]
            [SerializeField]
            private WeakAssetReference m_FtuePopupPrefab;
            [SerializeField]
            private bool m_IsHardLevel;
            [SerializeField]
            private string m_CharacterIntroducedInLevel;
            [SerializeField]
            private string m_SceneObjectAssetName;
            [SerializeField]
            private List<PuzzleFTUESteps> m_FTUESteps = new List<PuzzleFTUESteps>();
            public WeakAssetReference LevelReference
            {
                get
                {
                    return m_LevelReference;
                }
                set
                {
                    m_LevelReference = value;
                }
            }
            public WeakAssetReference FtuePopupPrefab
            {
                get
                {
                    return m_FtuePopupPrefab;
                }
                set
                {
                    m_FtuePopupPrefab = value;
                }
            }
            public List<PuzzleFTUESteps> FTUESteps
            {
                get
                {
                    return m_FTUESteps;
                }
                set
                {
                    m_FTUESteps = value;
                }
            }
            public bool IsHardLevel
            {
                get
                {
                    return m_IsHardLevel;
                }
                set
                {
                    m_IsHardLevel = value;
                }
            }
            public string CharacterIntroducedInLevel
            {
                get
                {
                    return m_CharacterIntroducedInLevel;
                }
                set
                {
                    m_CharacterIntroducedInLevel = value;
                }
            }
            /// <summary>
            /// Null and "" both count as no character, so only a string with at least one character
            /// gives true.
            /// </summary>
            public bool IsCharacterIntroducedInLevel
            {
                get
                {
                    return !string.IsNullOrEmpty(CharacterIntroducedInLevel);
                }
            }
            public string SceneObjectAssetName
            {
                get
                {
                    return m_SceneObjectAssetName;
                }
                set
                {
                    m_SceneObjectAssetName = value;
                }
            }
            public bool HasFTUEData
            {
                get
                {
                    // True if either source of FTUE data is present: a popup prefab with a
                    // non-empty AssetName, or at least one step. A popup whose AssetName is empty
                    // together with a null or empty step list gives false.
                    return (m_FtuePopupPrefab != null && !string.IsNullOrEmpty(m_FtuePopupPrefab.AssetName)) || (m_FTUESteps != null && m_FTUESteps.Count > 0);
                }
            }
            
            /// <summary>
            /// Builds a new instance rather than using MemberwiseClone, so each reference-typed
            /// field is chosen explicitly; the two string fields are copied by reference.
            /// </summary>
            public LevelData Clone()
            {
                LevelData newLevelData = new LevelData();
                //Shallow copy
                newLevelData.IsHardLevel = this.IsHardLevel;
                
                // Each non-null WeakAssetReference is rebuilt from its GUID and AssetName, so the
                // copy holds its own instance.
                newLevelData.LevelReference = this.LevelReference == null ? null : new WeakAssetReference(this.LevelReference.GUID, this.LevelReference.AssetName);
                newLevelData.FtuePopupPrefab = this.FtuePopupPrefab == null ? null : new WeakAssetReference(this.FtuePopupPrefab.GUID, this.FtuePopupPrefab.AssetName);
                
                //Deep copy
                newLevelData.FTUESteps = CloneFTUESteps(this.FTUESteps);
                newLevelData.CharacterIntroducedInLevel = this.CharacterIntroducedInLevel;
                newLevelData.SceneObjectAssetName = this.SceneObjectAssetName;
                
                return newLevelData;
            }
            /// <summary>
            /// Clones each step through PuzzleFTUESteps.Clone into a list of matching capacity;
            /// unlike HasFTUEData, this needs a non-null list.
            /// </summary>
            public static List<PuzzleFTUESteps> CloneFTUESteps(List<PuzzleFTUESteps> ftueSteps)
            {
                List<PuzzleFTUESteps> clonedSteps = new List<PuzzleFTUESteps>(ftueSteps.Count);
                for (int i = 0; i < ftueSteps.Count; ++i)
                {
                    clonedSteps.Add(ftueSteps[i].Clone());
                }
                return clonedSteps;
            }
        }
        
        /// <summary>
        /// One Orange Throne event: an ID, start and end times stored as long, rewards for
        /// defeating the snowball and carrot reward tiers.
        /// </summary>
        [System.Serializable]
        public class OrangeThroneEventData
        {
            [SerializeField]
            private long m_EventID;
            [SerializeField]
            private long m_StartTime;
            [SerializeField]
            private long m_EndTime;
            [SerializeField]
            private List<string> m_SnowballDefeatedRewards = new List<string>();
            [SerializeField]
            private List<OrangeThroneRewardTierData> m_RewardTiers = new List<OrangeThroneRewardTierData>();
            public long EventID
            {
                get
                {
                    return m_EventID;
                }
                set
                {
                    m_EventID = value;
                }
            }
            public long StartTime
            {
                get
                {
                    return m_StartTime;
                }
                set
                {
                    m_StartTime = value;
                }
            }
            public long EndTime
            {
                get
                {
                    return m_EndTime;
                }
                set
                {
                    m_EndTime = value;
                }
            }
            /// <summary>
            /// Get-only, so callers edit the list in place; the same holds for RewardTiers.
            /// </summary>
            public List<string> SnowballDefeatedRewards
            {
                get
                {
                    return m_SnowballDefeatedRewards;
                }
            }
            public List<OrangeThroneRewardTierData> RewardTiers
            {
                get
                {
                    return m_RewardTiers;
                }
            }
            /// <summary>
            /// Scalars are copied directly, and the reward string list goes into a new list that
            /// shares the same strings. Each tier is cloned, so changing tiers on the copy leaves
            /// this event unchanged. Both list fields must be non-null.
            /// </summary>
            public OrangeThroneEventData Clone()
            {
                OrangeThroneEventData cloned = new OrangeThroneEventData();
                
                cloned.m_EventID = m_EventID;
                cloned.m_StartTime = m_StartTime;
                cloned.m_EndTime = m_EndTime;
                cloned.m_SnowballDefeatedRewards = new List<string>(m_SnowballDefeatedRewards);
                
                cloned.m_RewardTiers = new List<OrangeThroneRewardTierData>();
                for(int i=0; i < m_RewardTiers.Count; ++i)
                {
                    cloned.m_RewardTiers.Add(m_RewardTiers[i].Clone());
                }
                
                return cloned;
            }
        }
        
        /// <summary>
        /// Wraps the list of Orange Throne level groups.
        /// </summary>
        [System.Serializable]
        public class OrangeThroneLevelData
        {
            [SerializeField]
            private List<OrangeThroneLevelGroup> m_LevelGroups = new List<OrangeThroneLevelGroup>();
            
            public List<OrangeThroneLevelGroup> LevelGroups
            {
                get
                {
                    return m_LevelGroups;
                }
            }
        }
        
        /// <summary>
        /// A group of LevelData entries, exposed only through a get-only list.
        /// </summary>
        [System.Serializable]
        public class OrangeThroneLevelGroup
        {
            [SerializeField]
            private List<LevelData> m_Levels = new List<LevelData>();
            public List<LevelData> Levels
            {
                get
                {
                    return m_Levels;
                }
            }
        }
        
        /// <summary>
        /// Pairs a list of reward strings with a RequiredCarrots count.
        /// </summary>
        [System.Serializable]
        public class OrangeThroneRewardTierData
        {
            [SerializeField]
            private List<string> m_Rewards = new List<string>();
            [SerializeField]
            private int m_RequiredCarrots;
            
            public List<string> Rewards
            {
                get
                {
                    return m_Rewards;
                }
            }
            
            public int RequiredCarrots
            {
                get
                {
                    return m_RequiredCarrots;
                }
                set
                {
                    m_RequiredCarrots = value;
                }
            }
            
            /// <summary>
            /// Copies the count and builds a new reward list, so adding or removing rewards on the
            /// copy does not alter this tier.
            /// </summary>
            public OrangeThroneRewardTierData Clone()
            {
                OrangeThroneRewardTierData cloned = new OrangeThroneRewardTierData();
                
                cloned.m_RequiredCarrots = m_RequiredCarrots;
                cloned.m_Rewards = new List<string>(m_Rewards);
                
                return cloned;
            }
        }
        
        /// <summary>
        /// Chapters and TestChapters are separate serialized lists, each exposed through a get-only
        /// property.
        /// </summary>
        [SerializeField]
        private List<ChapterData> m_Chapters = new List<ChapterData>();
        [SerializeField]
        private List<ChapterData> m_TestChapters = new List<ChapterData>();

        public List<ChapterData> Chapters
        {
            get
            {
                return m_Chapters;
            }
        }

        public List<ChapterData> TestChapters
        {
            get
            {
                return m_TestChapters;
            }
        }
        
        /// <summary>
        /// Initialised so a newly constructed config holds an empty group list instead of null.
        /// </summary>
        [SerializeField]
        private OrangeThroneLevelData m_OrangeThroneLevels = new OrangeThroneLevelData();
        [SerializeField]
        private List<OrangeThroneEventData> m_OrangeThroneEvents = new List<OrangeThroneEventData>();
        
        public OrangeThroneLevelData OrangeThroneLevels
        {
            get
            {
                return m_OrangeThroneLevels;
            }
        }
        public List<OrangeThroneEventData> OrangeThroneEvents
        {
            get
            {
                return m_OrangeThroneEvents;
            }
        }
    }
}
