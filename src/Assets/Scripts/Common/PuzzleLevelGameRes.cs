/*
 * Defines the serialized data assets and lookup helpers for a match-three puzzle game.
 * PuzzleLevelGame is a lazily loaded Resources asset that holds chapter and level order lists
 * together with the scene and objective resource entries. PuzzleLevelGameRes carries the board
 * tuning: nested settings classes, prefab arrays, reward values and type-keyed lookups. Its Build
 * method turns serialized lists into dictionaries through GlobalLogic.Build and
 * SpecialPieceInfo.Build, so it must run before any of those lookups are used. MatchSizeReward
 * scores a list of board spots, reading the zone score tables from the PuzzleLevelGameRes reached
 * through Puzzle.get.puzzleLevelData.
 */
using gamelib.pets.types;
using leash.core.logging;
using leash.core.subsystems;
using leash.game;
using leash.game.resourcemanager;
using MatchThree;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Serialized per-scene presentation data: sprites, texts and materials for a scene's map node,
/// objective and character, plus nested override entries that pair an objective type with a HUD
/// sprite and material, and a round-over popup object.
/// </summary>
[Serializable]
public class SceneResourceInfo
{
  public string m_SceneResource;
  public Sprite m_MapNodeSprite;

    public Sprite m_UpcomingPetSprite;
    public Sprite m_LockedMapNodeSprite;
    public String m_ObjectiveText;
    public Sprite m_ObjectiveSprite;
    public Material m_ObjectiveSpriteMaterial;
    public string m_FailText;
    public List<String> m_WinTextList;
    public string m_Character;
    public Sprite m_CharacterSprite;
    public Sprite m_CharacterSpriteLoss;
    public List<String> m_CharacterSpriteLossText;
    public Material m_CharacterSpriteMaterial;
    public Material m_CharacterSpriteMaterialLoss;

    /// <summary>
    /// The attribute limits the weak reference to GameObject assets, so the intro prefab is held as
    /// a reference rather than as a direct GameObject field.
    /// </summary>
    [WeakAssetReference(typeof(GameObject))]
    public WeakAssetReference m_IntroPrefab;

    /// <summary>
    /// UnityEngine.Random.Range with int arguments excludes the upper bound, so the index falls in
    /// 0..Count-1; with three win texts it is 0, 1 or 2. The list needs at least one entry.
    /// </summary>
    public string GetRandomWinText()
    {
        int index = UnityEngine.Random.Range(0, m_WinTextList.Count);
        return m_WinTextList[index];
    }

    [Serializable]
    public class ObjectiveOverrides
    {
        public Objective.Types m_Type;
        public Sprite m_HUDSprite;
        public Material m_Material;
    }

    [Serializable]
    public class UIOverrides
    {
        public GameObject m_RoundOverPopup;
    }

    public List<ObjectiveOverrides> m_ObjectiveOverrides;
    public UIOverrides m_UIOverrides;
}

/// <summary>
/// Per-objective-type HUD art, which can hold one sprite per tile set, plus the respawn data for
/// that objective's pieces.
/// </summary>
[Serializable]
public class ObjectiveResourceInfo
{
  public Objective.Types m_Objective;
  public SpriteAndMaterial[] m_HUDSprites;
  public bool m_DisplayTargetInsteadOfRemainingOnHUD;
  public RespawnInfo m_RespawnInfo;

    /// <summary>
    /// Resolves in this order: a null array gives an empty SpriteAndMaterial; a single entry is
    /// returned for every tile set; otherwise the entry at the game manager's CurrentTileSet is
    /// returned. For example, with three sprites, tile set 1 gives m_HUDSprites[1], while tile set
    /// 4 falls through to a new default.
    /// </summary>
    public SpriteAndMaterial GetHUDSprite()
    {
    // The game manager is fetched from the GameSystems container before any check, so this lookup
    // runs on every call, including the null and single-entry paths that never use it.
    IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
        if (m_HUDSprites == null)
        {
            return new SpriteAndMaterial();
        }

        if (m_HUDSprites.Length == 1)
        {
            return m_HUDSprites[0];
        }

        if (gameManager.CurrentTileSet < m_HUDSprites.Length)
        {
            return m_HUDSprites[gameManager.CurrentTileSet];
        }

        return new SpriteAndMaterial();
    }

    [Serializable]
    public class RespawnInfo
    {
      public List<string> m_RespawnPieceIds;
      public bool m_ExternalSystemWillHandleRespawn;
    }
}

/// <summary>
/// One chapter, serialized as two integer lists: one for puzzles and one for quests.
/// </summary>
[Serializable]
public class PuzzleLevelSet
{
    [SerializeField]
    public List<int> m_PuzzleIndices;

    [SerializeField]
    public List<int> m_QuestIndices;
}

/// <summary>
/// ScriptableObject that holds the chapter sets, the order lists and the scene and objective
/// resource lists. Callers reach it through the static Instance property.
/// </summary>
public class PuzzleLevelGame : ScriptableObject
{

  [SerializeField]
  public PuzzleLevelSet[] m_AllChapters;

  [SerializeField]
  public List<int> m_ChapterOrder;

  [SerializeField]
  public List<int> m_TestLevelOrder;

  [SerializeField]
  public List<FTUEVariant> m_FTUEVariants;

    /// <summary>
    /// Each variant carries its own chapter order list, in the same form as m_ChapterOrder.
    /// </summary>
    [Serializable]
    public struct FTUEVariant
    {
        public List<int> m_ChapterOrder;
    }

    public List<SceneResourceInfo> m_SceneResourceInfo;
    public List<ObjectiveResourceInfo> m_ObjectiveResourceInfo;


    // Singleton
    public static PuzzleLevelGame Instance
    {
        // On first access the asset named "PuzzleLevelGame" is loaded from Resources and cached.
        // Resources.Load returns null when the asset is missing, which leaves s_Instance null, so
        // every later access tries the load again.
        get
        {
            if (s_Instance == null)
            {
                s_Instance = Resources.Load<PuzzleLevelGame>("PuzzleLevelGame");
            }
            return s_Instance;
        }
    }

    /// <summary>
    /// Static cache behind Instance. Nothing here clears it, so after one successful load every
    /// caller gets the same object.
    /// </summary>
    private static PuzzleLevelGame s_Instance;
}

/**
 * PuzzleLevelGameRes.cs
 * PuzzleLevelGameRes file containing the PuzzleLevelGameRes.cs ScriptableObject class.
 */

public class PuzzleLevelGameRes : ScriptableObject
{
    /// <summary>
    /// Logger in the Game group. Build uses it for its asserts.
    /// </summary>
    private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "PuzzleLevelGameRes");

    [Serializable]
    public class Layer
    {
        public Sprite m_Sprite;
        public GameObject m_ClearFXPrefab;
    }

    [Serializable]
    public class EvilWallInfo
    {
        public EvilWall.Type m_Type;
    }

    /// <summary>
    /// One bonus rule that applies to each match type in m_MatchTypes. SplashBonusSettings.Build
    /// maps each of those types to this object.
    /// </summary>
    [Serializable]
    public class SplashBonus
    {
        public List<MatchThree.EMatchType> m_MatchTypes;

        // The amount of bonuses or splashes to spawn
        // eg. m_NumBonuses = 3 means we grab 3 random pieces on the gameboard and
        // adds a splash of 1, 2 or 3 (m_MinBonus, m_MaxBonus)
        public int m_NumBonuses;
        // The numbre of splashes spawned is a random number between these ranges
        public int m_MinBonus = 1;
        public int m_MaxBonus = 3;
        public bool m_SplashAnyPieceLocation;
        public bool m_SplashAnyPieceType;
        public bool m_SkipSplashGFX;
    }

    // Settings that dictate how the game splashes
    [Serializable]
    public class SplashBonusConfig
    {
        public int m_MaxBonus;
        public int m_FalloffPerTurn;
        public bool m_NoSplashOnCascades;
        public bool m_MultiplyPowerups;
        public bool m_InstantMultiplyPowerups;
    }

    [Serializable]
    public class SplashBonusSettings
    {
        public SplashBonusConfig m_Config;
        public List<SplashBonus> m_MatchBonuses;
        public bool m_UsePowerupBonus;
        public SplashBonus m_PowerupBonus;
        public GameObject m_BonusPrefab;
        public GameObject m_SplashPrefab;
        public AnimationClip m_DoubleClip;

        /// <summary>
        /// Null until Build runs. After that it holds a key for each EMatchType value returned by
        /// AIUtils.GetEnumValues, with null where no bonus lists the type. Indexing those keys will
        /// not throw, but callers must handle a null result.
        /// </summary>
        public Dictionary<EMatchType, SplashBonus> typeToBonus
        {
            get; private set;
        }

        /// <summary>
        /// Creates a new dictionary on each call, seeds every match type with null, then fills it
        /// from m_MatchBonuses in list order. If a type appears in two bonuses, the later bonus
        /// wins.
        /// </summary>
        public void Build()
        {
            typeToBonus = new Dictionary<EMatchType, SplashBonus>();
            foreach(EMatchType type in AIUtils.GetEnumValues<EMatchType>())
            {
                typeToBonus[type] = null;
            }

            foreach (SplashBonus bonus in m_MatchBonuses)
            {
                foreach (EMatchType match in bonus.m_MatchTypes)
                {
                    // Indexer assignment rather than Add, so a type listed twice overwrites the
                    // earlier entry instead of throwing.
                    typeToBonus[match] = bonus;
                }
            }
        }
    }

    public ScrollingGameboardSettings m_ScrollingGameboardSettings;
    public SwapSettings m_SwapSettings;
    public FillSettings m_FillSettings;
    public CascadeSettings m_CascadeSettings;
    public DestroyBlockSettings m_DestroyBlockSettings;
    public DestroyPieceSettings m_DestroyPieceSettings;
    public PowerupSettings m_PowerupSettings;
    public AITargeterSettings m_AITargeterSettings;
    public FrostingSettings m_FrostingSettings;
    public DropperRespawnSettings m_DropperRespawnSettings;
    public SpecialPieceInfo m_SpecialPieceInfo;
    public GlobalLogic m_GlobalLogic;
    public MovesLeftReward m_MovesLeftReward;

    /// <summary>
    /// MatchSizeReward reads m_ScoreValues[count - 1], so a two-piece match reads index 1.
    /// </summary>
    [Tooltip("Index 1 only hits when two combo tiles are matched. Should always be set to 0 score.")]
    public MatchSizeReward m_MatchSizeRewards;

    public PositiveScoreZoneValues m_PositiveScoreZoneValues;
    public PositiveScoreZoneValues m_NegativeScoreZoneValues;

    public int m_MinChainLength = 3;

    [Tooltip("Once a level is complete, each unused move gives this much score")]
  public int m_BonusMoveRewardPerMove = 1000;
    [Tooltip("How many steps should the audio for each bonus move increase before stopping")]
    public int m_BonusMoveStepLimit = 15;
    
    [Tooltip("This value gets multiplied by the revealed objects height and width to give a final score.")]
    public int m_RevealPerCellReward = 1000;
    public int m_LockWallRevealReward = 3000;

    // Points rewarded for finishing off a squirrel
    public int m_SquirrelDestroyReward = 1000;
    // Points rewarded for finishing off a blocker
    public int m_BlockerReward = 1000;

    // Settings for ICE BLOCKS
    [Serializable]
    public class IceBlockSettings
    {
        public int m_DistractorEndReward = 250; // Points rewarded for letting Syl not get distracted by an ice block
        public int m_DistractorDestroyReward = 1000; // Points rewarded for destroying ice block
        public int m_BirdEnterReward = 10; // Points rewarded for entering birds in an ice block
        public int m_BirdWithPowerupEnterReward = 20;   // Points rewarded for entering birds powerup in an ice block
    }

    public IceBlockSettings m_IceBlockSettings;

    /// <summary>
    /// Runs GlobalLogic.Build and SpecialPieceInfo.Build, builds the reveal dictionary, then checks
    /// the evil wall list. It must run before GetRevealInfo,
    /// SpecialPieceInfo.GetEffects/GetSettings and GlobalLogic.splDict are used, because each of
    /// those reads a dictionary that is created here and is null until then.
    /// </summary>
    public void Build()
    {
        m_GlobalLogic.Build();
        m_SpecialPieceInfo.Build();

        // A fresh dictionary on every call, so running Build a second time does not collide with
        // keys added by the first run.
        m_pRevealInfoDictionary = new Dictionary<BoardReveal.Type, BoardRevealInfo>();
        foreach (BoardRevealInfo info in m_RevealInfoList)
        {
            BoardReveal.Type type = info.m_Type;
            // Whatever the assert does, Dictionary.Add on the next line throws ArgumentException
            // for a duplicate type, which stops Build before the evil wall check.
            s_Log.Assert(!m_pRevealInfoDictionary.ContainsKey(type), "Build", "Info mapping for type: {0} has already been added!", type.ToString());
            m_pRevealInfoDictionary.Add(type, info);
        }

        // GetEvilWallInfo indexes this list by the integer value of EvilWall.Type. The check
        // therefore expects exactly two entries, at positions 0 and 1, ordered to match those
        // values.
        s_Log.Assert(m_EvilWallInfoList.Count == 2, "Build", "EvilWallInfoList must total exactly: " + 2);
    }

    /**
     *
     * HARD CODED DATA
     *
     */
    public GameObject[] m_Jellies;
    public GameObject[] m_Frosting;
    public GameObject[] m_Paint;
    public GameObject[] m_Blockers;
    public GameObject[] m_Case;
    public GameObject[] m_Basket;
    public GameObject[] m_LockWall;
    public GameObject[] m_NormanLights;
    public GameObject[] m_ConveyorBelts;
    public GameObject[] m_Portals;
    public GameObject m_ViperHead;
    public GameObject m_ViperBody;

    public PuzzlePieceMod[] m_PieceAddOns;
    public GameObject m_CustomerIcon;
    public GameObject m_RevealIcon;
    public PuzzlePieceMod m_FriendHammerMod;
    public PuzzlePieceMod m_DoubleSpatulaMod;
    public PuzzlePieceMod m_SmallMalletMod;
    public PuzzlePieceMod m_RowColumnMod;
    public PuzzlePieceSet[] m_Sets;
    public List<Sprite> m_JellyRevealSprites;
    public GameObject m_EvilWallPrefab;
    public List<EvilWallInfo> m_EvilWallInfoList;
    /// <summary>
    /// Gives each visual type two consecutive slots: even for the in portal, odd for the out
    /// portal. The modulo wraps indices past the array end. Example: visual type 2 as an out portal
    /// gives 2*2+1 = 5, and with four portals 5 % 4 = 1. An empty array makes the modulo throw
    /// DivideByZeroException.
    /// </summary>
    public GameObject GetPortal(Transport.VisualType eVisualType, bool bOutPortal)
    {
        int index = (((int)eVisualType * 2) + (bOutPortal ? 1 : 0)) % m_Portals.Length;
        return m_Portals[index];
    }

    /// <summary>
    /// Built by Build from m_RevealInfoList and null before that, so GetRevealInfo throws if Build
    /// has not run.
    /// </summary>
    private Dictionary<BoardReveal.Type, BoardRevealInfo> m_pRevealInfoDictionary;
    public List<BoardRevealInfo> m_RevealInfoList;
    /// <summary>
    /// Returns null for a type that has no entry in m_RevealInfoList.
    /// </summary>
    public BoardRevealInfo GetRevealInfo(BoardReveal.Type eType)
    {
        BoardRevealInfo pInfo = null;
        m_pRevealInfoDictionary.TryGetValue(eType, out pInfo);
        return pInfo;
    }

    /// <summary>
    /// The bounds check returns null for any enum value outside 0..Count-1 instead of throwing.
    /// </summary>
    public EvilWallInfo GetEvilWallInfo(EvilWall.Type eType)
    {
        EvilWallInfo pInfo = null;
        int index = (int)eType;
        if (index > -1 && index < m_EvilWallInfoList.Count)
        {
            pInfo = m_EvilWallInfoList[index];
        }

        return pInfo;
    }

    [Serializable]
    public class ScrollingGameboardSettings
    {
        public int m_NumRowsVisibleBelowLowestDropper = 4;
        public int m_LockWallNumRowsVisibleAboveHighest = 3;
        public int m_LockWallStartMovingAtNumRowsVisibleBelowHighest = 2;
    }

    [Serializable]
    public class SwapSettings
    {
        public float m_SwapTime;
        public int m_SwapSpins;
        public float m_SwapScale;
    }

    [Serializable]
    public class DestroyBlockSettings
    {
        public float m_TimeBetweenBlocks;
        public float m_TimeBetweenUserBlocks;
        public float m_MergePiecesTime;
        public PieceEffect m_MergePiecesEffect;
    }

    [Serializable]
    public class DestroyPieceSettings
    {
        public PieceEffect m_defaultDestroyPieceEffect;
        public UIScorePop m_ScorePop;
        public UIScorePop m_ScorePopLQ;
    }

    /// <summary>
    /// Maps a match type to the piece mod and prefab it produces. The prefab stays
    /// CommonLevelSetRes.ePrefabTypes.Invalid unless it is set in the inspector.
    /// </summary>
    [Serializable]
    public class PowerupCreateDefinition
    {
        public MatchThree.EMatchType m_MatchType;
        public PuzzlePieceMod.eTypes m_ResultPieceMod;
        public CommonLevelSetRes.ePrefabTypes m_ResultPrefab = CommonLevelSetRes.ePrefabTypes.Invalid;
    }

    [Serializable]
    public class PowerupComboDefinition
    {
        public PuzzlePieceMod.eTypes m_Piece1;
        public PuzzlePieceMod.eTypes m_Piece2;
        public PuzzlePieceMod.eTypes m_ResultPieceMod;
        public CommonLevelSetRes.ePrefabTypes m_ResultPrefab = CommonLevelSetRes.ePrefabTypes.Invalid;
    }

    [Serializable]
    public class PowerupSettings
    {
        public List<PowerupCreateDefinition> m_PowerupCreation;
        public List<PowerupComboDefinition> m_ComboCreation;
    }
    
    /// <summary>
    /// A cascade-count threshold paired with the value that ShouldPreventMatch compares against its
    /// Range(0, 100) roll.
    /// </summary>
    [Serializable]
    public class CascadeLimitPair
    {
        public int m_CascadeCount;
        public int m_NoMatchProbability;
    }

    [Serializable]
    public class DropperRespawnSettings
    {
        public int m_MinMovesBeforeRespawn;
        public int m_MaxMovesBeforeRespawn;
    }

    [Serializable]
    public class CascadeLimit
    {
        public List<CascadeLimitPair> m_LimitPairs;

        /// <summary>
        /// Picks a chance from m_LimitPairs for the current cascade count, then rolls Range(0, 100)
        /// and prevents the match when the roll is below that chance. Example: with pairs (3, 20)
        /// and (5, 60), a count of 4 uses 20, a count of 6 uses 60, and a count of 2 keeps 0, which
        /// no roll of 0 or more can beat.
        /// </summary>
        public bool ShouldPreventMatch(int nCascadeCount)
        {
            int nChanceToPrevent = 0;
            for (int i = 0; i < m_LimitPairs.Count; i++)
            {
                // The loop has no break, so the last qualifying pair in list order wins. The list
                // must be in ascending threshold order for the highest threshold to apply; with
                // [(5, 60), (3, 20)], a count of 6 ends on 20.
                if (nCascadeCount >= m_LimitPairs[i].m_CascadeCount)
                {
                    nChanceToPrevent = m_LimitPairs[i].m_NoMatchProbability;
                }
            }

            // The sequence is drawn from on every call, even when the chance is 0, so skipping the
            // roll would shift every later value taken from PuzzleRandomNumberSequence.
            int nRoll = PuzzleRandomNumberSequence.Get().Range(0, 100);
            if (nRoll < nChanceToPrevent)
            {
                return true;
            }

            return false;
        }
    }
    
    [Serializable]
    public class CascadeSettings
    {
        public CascadeLimit m_DefaultLimit;
        public int m_BonusPerCascadeLevel = 100;
    }

    [Serializable]
    public class FillSettings
    {
        public float m_PreFillDelay;
        public bool m_FillFromSide;
        public int m_MaxConcurrentBlockBreaks;
        public float m_BreakableCleanupDelay;

        // The delay after filling the gameboard
        public float m_PendingPieceDelay;
    }

    [Serializable]
    public class AITargeterSettings
    {
        public int m_RandomWeight;

        public AITargetWeights m_ScoreWeights;
        public AITargetWeights m_RevealWeights;
        public AITargetWeights m_RecipeWeights;
        public AITargetWeights m_DropperWeights;
        public AITargetWeights m_SquirrelsWeights;
        public AITargetWeights m_DiggingWeights;
        public AITargetWeights m_NormanLightWeights;
    }

    [Serializable]
    public class AITargetWeights
    {
        public int m_TileEaterWeight;
        public int m_NormalTileWeight = 20;
        public int m_ComboPieceWeight = 10;
        public int m_RecipePieceWeight;
        public int m_LockedWeight = 50;
        public int m_BreakableWallWeight = 50;
        public int m_WrapperWeight = 50;
        public int m_EvilWallWeight = 50;
        public int m_LockWallWeight = 50;
        public int m_MovableWallWeight = 50;

        // The distance from the bottom of a space below the dropper needs to be... before it's worth targeting.
        // The value here is the weight given to such spaces
        // I.e. : Breakables can spawn here.
        public int m_BelowDropperWeight;

        // Weight between "Digging Items"
        // Like frosting, blockers, picnic basket or paint splashes
        public int m_DiggingItemWeight;

        public int m_DistractorWeight = 5000;
        public int m_ScoreZoneWeight;
        public int m_NegativeScoreZoneWeight;

        public int m_NormanUnlitWeight;
        public int m_NormanHalfLitWeight;
        public int m_NormanLitWeight;
    }

    [Serializable]
    public class FrostingSettings
    {
        public bool m_SpreadFromSwappedPiece;
    }

    public List<Color> m_TempColorChangerTints;
    public List<Material> m_TempAITargeterMaterials; // TEMP DEBUG
    public List<Sprite> m_TempAreaClearSprites;      // TEMP DEBUG
    public List<Sprite> m_RowClearSprites;
    public List<Sprite> m_ColumnClearSprites;
    public List<Sprite> m_AlarmClockSprites;
    public List<Sprite> m_ColorChangerSprites;

    // Sweetpea and materials
    public List<Material> m_SweetpeaMaterials;

    [Serializable]
    public class SpecialPieceSettings
    {
        public string m_Name;
        public PuzzlePieceMod.eTypes m_Type;
        public bool m_TapToActivate;
        public int m_NumLayers;
        public List<GameObject> m_Layers;
        public List<float> m_LayerScale;
        public bool m_ShowLayerCount;
    }

    [Serializable]
    public class SpecialPieceFatRowAndColumnClearInfo
    {
        public PieceEffect m_RowClearEffect;
        public PieceEffect m_ColumnClearEffect;
    }

    [Serializable]
    public class SpecialPieceLineClearInfo
    {
        public float m_TravelSpeed;
        public int m_MaxTravelDistance;
    }

    [Serializable]
    public class SpecialPieceAreaClearInfo
    {
        public int m_Radius;
        public float m_SecondaryClearDelay;
    }

    [Serializable]
    public class SpecialPieceColorBombInfo
    {
        public float m_RadialSpeed;
        public float m_RadialDistance;
        public float m_PreDestroyWait;
        public PieceEffect m_HitSpotEffect;
        public PieceEffect m_PopupPieceEffect;
        public PieceEffect m_HitAllBuildupEffect;
    }

    [Serializable]
    public class SpecialPieceColorChangerInfo
    {
        public GameObject m_SplashPrefab;
        public GameObject m_ChangePrefab;
        public float m_SpotToSpotDelay;
        public float m_PreDestroyWait;
        public float m_FXFlyTime;
        public float m_ComboRoundDelay;
        public int m_LineClearsToHitPerRound;
        public int m_AreaClearsToHitPerRound;
        public int m_ParakeetsToHitPerRound;
    }

    /// <summary>
    /// Holds the special piece effect and settings lists plus tuning for each kind of clear. Build
    /// turns the two lists into dictionaries keyed by piece mod type.
    /// </summary>
    [Serializable]
    public class SpecialPieceInfo
    {
        public List<SpecialPieceEffects> m_Pieces;
        private Dictionary<PuzzlePieceMod.eTypes, SpecialPieceEffects> m_TypeToPiece;

        public List<SpecialPieceSettings> m_PieceSettings;
        private Dictionary<PuzzlePieceMod.eTypes, SpecialPieceSettings> m_TypeToPieceSettings;

        public SpecialPieceLineClearInfo m_LineClear;
        public SpecialPieceAreaClearInfo m_AreaClear;
        public SpecialPieceFatRowAndColumnClearInfo m_FatRowAndColumnClear;
        public SpecialPieceAreaClearInfo m_DoubleAreaClear;
  
        public SpecialPieceColorBombInfo m_ColorBomb;
        public SpecialPieceColorChangerInfo m_ColorChanger;

        /// <summary>
        /// Called from PuzzleLevelGameRes.Build, and rebuilds both dictionaries on each call.
        /// Because it uses Add, two entries with the same m_Type in either list throw
        /// ArgumentException.
        /// </summary>
        public void Build()
        {
            m_TypeToPiece = new Dictionary<PuzzlePieceMod.eTypes, SpecialPieceEffects>();
            for (int i = 0; i < m_Pieces.Count; i++)
            {
                SpecialPieceEffects pPiece = m_Pieces[i];
                m_TypeToPiece.Add(pPiece.m_Type, pPiece);
            }

            m_TypeToPieceSettings = new Dictionary<PuzzlePieceMod.eTypes, SpecialPieceSettings>();
            for (int i = 0; i < m_PieceSettings.Count; i++)
            {
                SpecialPieceSettings pSettings = m_PieceSettings[i];
                m_TypeToPieceSettings.Add(pSettings.m_Type, pSettings);
            }
        }

        /// <summary>
        /// Returns null for an unlisted type. Before Build, m_TypeToPiece is null and this call
        /// throws.
        /// </summary>
        public SpecialPieceEffects GetEffects(PuzzlePieceMod.eTypes eType)
        {
            SpecialPieceEffects pPiece = null;
            m_TypeToPiece.TryGetValue(eType, out pPiece);
            return pPiece;
        }

        /// <summary>
        /// The two lists are keyed separately, so a type can have effects but no settings, or the
        /// reverse, and this lookup returns null independently of GetEffects.
        /// </summary>
        public SpecialPieceSettings GetSettings(PuzzlePieceMod.eTypes eType)
        {
            SpecialPieceSettings pSettings = null;
            m_TypeToPieceSettings.TryGetValue(eType, out pSettings);
            return pSettings;
        }
    }

    [Serializable]
    public class MovesLeftReward
    {
        public int m_SecondsLeftRequirement = 1;     // How many seconds left to trigger award. 0 to Disable

        public int m_MovesLeftRequirement;          // How many moves left to trigger award. 0 to Disable
        public int m_SecondsPerReward = 3;           // Every X seconds left is a reward.
        public int m_MovesPerReward;                // Every X moves left is a reward.
        public List<PuzzlePieceMod.eTypes> m_PiecesAwarded;
        public List<PuzzlePieceMod.eTypes> m_DestroyOrder;
        public GameObject m_RewardFlightFX;
        public GameObject m_RewardEndingFX;
        public float m_SpawnTime;
        public float m_MoveTime;
        public float m_TriggerTime;
    }

    /// <summary>
    /// PuzzleLevelGameRes.Build keys these entries by m_Type. Width and height default to a single
    /// cell.
    /// </summary>
    [Serializable]
    public class BoardRevealInfo
    {
        public BoardReveal.Type m_Type;
        public GameObject m_Prefab;

        public int m_Width = 1;
        public int m_Height = 1;
        public bool m_RotateAllowed;
        public bool m_KillPiecesWhenPlaced;
    }

    // Tweakable stuff in the scriptable object for the TileEater AI
    [Serializable]
    public class TileEaterTuning
    {
        public bool m_CanTargetDiagonal;
        public float m_TargetRecipeObjectiveChance = 1f;
        public int m_NumberOfEats = 1;
        public int m_NumberOfHitsToClear = 1; //Only PaintTile and Basket use this. Everything else will clear in a single hit if we let it eat it
    }

    // Tweakable stuff in the scriptable object for the TileEater AI
    public TileEaterTuning m_TileEaterTuningEasy;
    public TileEaterTuning m_TileEaterTuningHard;

    /// <summary>
    /// The weak reference is limited to PuzzleLevelSetRes assets.
    /// </summary>
    [WeakAssetReference(typeof(PuzzleLevelSetRes))]
    public WeakAssetReference m_GlobalPuzzleSetRes;
}

/// <summary>
/// Serialized rules for removal and special piece logic. Build derives a lookup set and a
/// type-keyed dictionary from them.
/// </summary>
[Serializable]
public class GlobalLogic
{
    public float m_PPAcc = 20.0f;   // Pause Particle Acceleration multiplier
    public float m_PPTermSpd = 40.0f; // Pause Particles termination speed (as in don't go faster than this)

  public List<PuzzlePieceMod.eTypes>            m_LimitedRemoval;
  public float            m_ChainPieceToPieceDelay;
  public List<SpecialPieceLogic>      m_SpecialPieceLogic;

    /// <summary>
    /// One logic entry covers every mod type in m_Types. m_SelectableFromChainMod defaults to true.
    /// </summary>
    [Serializable]
    public class SpecialPieceLogic
    {
        public string m_ID;
        public List<PuzzlePieceMod.eTypes> m_Types;
        public int m_PieceScore;
        public int m_Score;
        public float m_ScoreProgression;
        public bool m_Directional;
        public float m_PieceToPieceDelay;
        public eTriggerType m_TriggerOnChainHit;
        public eTriggerType m_TriggerOnDirectHit;
        public eTriggerType m_TriggerOnAboveBelow;
        public bool m_TriggerOnChainOne;
        public bool m_TriggerOnEndOfRound;
        public bool m_NoFillWait;
        public PuzzlePiece.eDieModes m_DieModeOverride;
        public bool m_SelectableFromChainMod = true;
    }

    /// <summary>
    /// Null until Build runs. After that it holds a key for each eTypes value returned by
    /// AIUtils.GetEnumValues, with null for types that have no SpecialPieceLogic.
    /// </summary>
    public Dictionary<PuzzlePieceMod.eTypes, SpecialPieceLogic> splDict
    {
        get; private set;
    }

    /// <summary>
    /// After Build this is the union of m_LimitedRemoval and every type named in
    /// m_SpecialPieceLogic, so any type with special logic counts as limited removal even if it is
    /// not in the serialized list.
    /// </summary>
    public HashSet<PuzzlePieceMod.eTypes> limitedRemoval
    {
        get; private set;
    }

    /// <summary>
    /// Creates the set and the dictionary afresh, then walks m_SpecialPieceLogic in order. A type
    /// named by two entries maps to the later one.
    /// </summary>
    public void Build()
    {
        // The HashSet constructor copies the list and drops duplicates, so changes to
        // m_LimitedRemoval after Build have no effect until Build runs again.
        limitedRemoval = new HashSet<PuzzlePieceMod.eTypes>(m_LimitedRemoval);

        splDict = new Dictionary<PuzzlePieceMod.eTypes, SpecialPieceLogic>();
        foreach(PuzzlePieceMod.eTypes type in AIUtils.GetEnumValues<PuzzlePieceMod.eTypes>())
        {
            splDict[type] = null;
        }

        foreach(SpecialPieceLogic sp in m_SpecialPieceLogic)
        {
            foreach(PuzzlePieceMod.eTypes type in sp.m_Types)
            {
                limitedRemoval.Add(type);
                splDict[type] = sp;
            }
        }
    }
}

/// <summary>
/// Scores a match by piece count from a table, with a per-piece overflow value for counts longer
/// than the table.
/// </summary>
[Serializable]
public class MatchSizeReward
{
    /// <summary>
    /// Holds only a score. The match size it belongs to is its position in m_ScoreValues plus one.
    /// </summary>
    [Serializable]
    public class ScoreSizePair
    {
        public int m_Score;
    }

    public List<ScoreSizePair> m_ScoreValues;
    /// <summary>
    /// Added once for each piece beyond the length of m_ScoreValues.
    /// </summary>
    public int m_OverflowValue;

    // Get score from this list of pieces
    // Takes the pieces, and calcs the score using our formula, outputting to string
    public int GetScoreFromPieceList(List<BoardSpot> pSpots)
    {
        // Three accumulators: nScore collects zone bonuses and the table score, nPuzzlePieceScore
        // collects the pieces' own scores, and nNumPieces counts the pieces that are scored. The
        // method returns the sum of the two scores.
        int nScore = 0;
        int nPuzzlePieceScore = 0;
        int nNumPieces = 0;

        for (int i = 0; i < pSpots.Count; ++i)
        {
            // Grab the piece from the spot
            PuzzlePiece pPiece = pSpots[i].puzzlePiece;
            // The zone is looked up for every spot, including spots with no piece, although only
            // counted pieces use it.
            ScoreZone.Mode eZoneType = ScoreZone.IsInAnyZone(pSpots[i].coordinates);
            PositiveScoreZoneValues pZoneSettings = null;
            // A Positive zone reads m_PositiveScoreZoneValues, and any other non-None mode reads
            // m_NegativeScoreZoneValues. Both tables come from the level's PuzzleLevelGameRes
            // through Puzzle.get, not from this object.
            if (eZoneType != ScoreZone.Mode.None)
            {
                // Filter which table we should copy from
                pZoneSettings = eZoneType == ScoreZone.Mode.Positive ? Puzzle.get.puzzleLevelData.PuzzleLevelGameRes.m_PositiveScoreZoneValues : Puzzle.get.puzzleLevelData.PuzzleLevelGameRes.m_NegativeScoreZoneValues;
            }

            // Null spots and pieces already marked scoreCounted add nothing and do not raise
            // nNumPieces, so a piece is scored only once across calls.
            if (pPiece != null && !pPiece.scoreCounted)
            {
                ++nNumPieces;
                // Combo, clock and climber pieces contribute their own score. Inside a zone, a
                // combo piece also adds ComboPieceHit, while clocks and climbers add
                // MovingRecipeItem.
                if (pPiece.IsComboPiece || pPiece.IsClock() || pPiece.IsClimber())
                {
                    // Combo pieces give score for the pieces they clear
                    nPuzzlePieceScore += pPiece.score;
                    // In a zone
                    if (eZoneType != ScoreZone.Mode.None)
                    {
                        if (pPiece.IsComboPiece)
                        {
                            nScore += pZoneSettings.ComboPieceHit;
                        }
                        else
                        {
                            nScore += pZoneSettings.MovingRecipeItem;
                        }
                    }
                }
                else if (eZoneType != ScoreZone.Mode.None)
                {
                    // Plain pieces add no score of their own here, only MatchedTile when they are
                    // inside a zone.
                    nScore += pZoneSettings.MatchedTile;
                }
                
                // The piece is marked after scoring, so a list that repeats the same piece counts
                // it only once.
                pPiece.scoreCounted = true;
            }
        }

        // Grab the score from the list
        if (nNumPieces > 0)
        {
            // Check if exceeds bounds
            if (m_ScoreValues.Count >= nNumPieces)
            {
                // Inside the table, the entry at nNumPieces - 1 is used. With scores [0, 0, 300,
                // 600], three pieces add 300 and four add 600.
                nScore += m_ScoreValues[nNumPieces - 1].m_Score;
            }
            else
            {
                // Past the table end, the last entry is used plus the overflow for each extra
                // piece. With four entries ending in 600 and an overflow of 200, six pieces add
                // 600 + 2*200 = 1000.
                int nMaxBase = m_ScoreValues.Count;
                nScore += m_ScoreValues[nMaxBase - 1].m_Score + ((nNumPieces - nMaxBase) * m_OverflowValue);
            }
        }

        // Example: three plain tiles outside any zone, with table entry 300, return 300 + 0.
        return nScore + nPuzzlePieceScore;
    }
}
