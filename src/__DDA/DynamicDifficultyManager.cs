/*
 * Chooses a difficulty value and a seed for each puzzle, then shifts that difficulty while a round
 * is played. SetupForPuzzle either finishes at once, when the feature is off or a replay is not
 * allowed, or posts the player's state to an advice endpoint. That endpoint's callback picks a
 * segment group and an optional seed and difficulty. SetupForPuzzleCompleted then applies server,
 * debug and simulation overrides and sets IsSetupForPuzzleCompleted. During a round, the start and
 * move event handlers keep a target and a measured progress per move, which
 * GetTargetPuzzleDifficulty compares to push the stored difficulty toward 0 or 1. Win/loss results
 * are kept as a short history in user keys for the offline group only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Procurios.Public;
using MiniJSON;
using UnityEngine;
using leash.core.behaviour;
using leash.core.subsystems;
using leash.core.config;
using leash.core.killswitches;
using leash.core.logging;
using leash.core.config.model;
using leash.core.network;
using leash.game.logging;
using leash.game.progress;


public class DynamicDifficultyManager : BaseBehaviour
{
    /// <summary>
    /// Segment group chosen for the current puzzle; it decides where the seed and difficulty come
    /// from in SetupForPuzzleCompleted.
    /// </summary>
    [Serializable()]
    public enum DDASegmentGroup
    {
        SegmentGroup_Control,
        SegmentGroup_Offline,
        SegmentGroup_Online,
    };

    /// <summary>
    /// Static instance, assigned in Awake; it stays null until that runs.
    /// </summary>
    public static DynamicDifficultyManager get { get; private set; }

    private const bool DEFAULT_DISABLED = false;

    /// <summary>
    /// Key used inside each stored history entry, holding true for a won round and false for a lost
    /// one.
    /// </summary>
    private const string GAMEHISTORY_VICTORY_KEY = "V";
    private const float kDefaultDDARequestTimeout = 2.0F;
    /// <summary>
    /// Format string: {0} is replaced by the platform and {1} by the advice type in SendDDARequest,
    /// unless config supplies another endpoint.
    /// </summary>
    private const string kDefaultDDAEndPointURL = "https://advice-api.example:443/em/v3/platform/{0}/advice/{1}";
    private const string kDefaultDDAAdviceType = "DDA";
    /// <summary>
    /// Midpoint of the 0..1 difficulty range, used whenever no advice or override supplies a value.
    /// </summary>
    private const float kDefaultDifficulty = 0.5F;
    /// <summary>
    /// Sent as "clientId" in every advice request body.
    /// </summary>
    private const string kClientID = "Pets";
    private const bool kIsReplayEnabled = false;


    private DynamicDifficultyManager() : base(LogGroups.DDA, "DynamicDifficultyManager") { }

    /// <summary>
    /// Read from tuning in Start; SaveGameResult trims the stored history so it never holds more
    /// entries than this.
    /// </summary>
    private int m_nMaxGameHistory = 0; // how many offline games to consider
    private int m_nTargetPuzzleSeed = 0;
    /// <summary>
    /// Filled through the out parameter of TrySelectRandomSeed, and only when a random seed is
    /// chosen.
    /// </summary>
    private int m_TargetPuzzleSeedID = -1;
    /// <summary>
    /// Seed and difficulty parsed from the advice response; null means the online and control paths
    /// fall back to a random seed and the default difficulty.
    /// </summary>
    private DynamicDifficultyPuzzleData m_PuzzleData = null;
    /// <summary>
    /// Result of the last setup, overwritten by SetupForPuzzle's control path or by DDACallback.
    /// </summary>
    private DDASegmentGroup m_SegmentGroup = DDASegmentGroup.SegmentGroup_Offline;
    /// <summary>
    /// Base difficulty for the current puzzle, kept within 0..1 by clamping in the setters and
    /// overrides; GetTargetPuzzleDifficulty adjusts from this value without storing the result.
    /// </summary>
    private float m_fTargetPuzzleDifficulty = kDefaultDifficulty;
    /// <summary>
    /// False from the start of SetupForPuzzle until SetupForPuzzleCompleted runs, which may be
    /// after an asynchronous HTTP response, so callers must wait for this flag before reading the
    /// seed or difficulty.
    /// </summary>
    public bool IsSetupForPuzzleCompleted { get; private set; }

    private DynamicDifficultyTuning m_pTuning = null;

    private DynamicDifficultySeeds m_pSeeds = null;
	
	/// <summary>
	/// Remotely selected tuning set for the rubber-band adjustment; while it is null, the k* field
	/// defaults below are used instead.
	/// </summary>
	private DynamicDifficultyVariant variant = null;

    /// <summary>
    /// Holds the three puzzle event listeners between OnEnable and OnDisable.
    /// </summary>
    private ZEventBank m_EventBank;


    #region Unity hooks

    // Called when the game object is created
    void Awake()
    {
        // Publishes this component as the static instance before any other component's Start can
        // query it.
        get = this;
        // The seeds component lives on the same GameObject and supplies random seeds keyed by
        // level asset name.
        m_pSeeds = gameObject.AddComponent<DynamicDifficultySeeds>();
    }

    void Start()
    {
        DebugMenu.AddBool("Dynamic Difficulty/Disable", false);
        DebugMenu.AddBool("Dynamic Difficulty/Puzzle/Always Use Randomized Fill", false);
        DebugMenu.AddBool("Dynamic Difficulty/Puzzle/Debug Log", false);
        DebugMenu.AddBool("Dynamic Difficulty/Puzzle/Override", false);
        DebugMenu.AddFloat("Dynamic Difficulty/Puzzle/Override Value", kDefaultDifficulty, 0.0F, 1.0F);
        DebugMenu.AddBool("Dynamic Difficulty/Puzzle/Cascade Unlimited", false);
        DebugMenu.AddBool("Dynamic Difficulty/Puzzle/Override Fill Tests", false);
        DebugMenu.AddInt("Dynamic Difficulty/Puzzle/Override Fill Test Value", 4, 2, 8);

        // Tuning must be loaded before its singleton is read on the next line.
        DynamicDifficultyTuning.LoadResource();

        m_pTuning = DynamicDifficultyTuning.get;
        // The offline lose-streak setting doubles as the length of the kept game history.
        m_nMaxGameHistory = m_pTuning.m_Global.m_OfflineLoseStreakBeforeAdjustment;

        // Runs after tuning load; if any dependency is missing, variant stays null and the
        // defaults are used.
        InitializeDynamicDifficultyVariant();
    }

    void OnEnable()
    {
        // Listeners are created on every enable, so the matching RemoveAll in OnDisable stops
        // callbacks while the component is inactive.
        m_EventBank = new ZEventBank(ZEventBank.Listener<PuzzleRoundStartEvent>(OnPuzzleRoundStartEvent),
                                     ZEventBank.Listener<PuzzleMoveCompleteEvent>(OnPuzzleMoveCompleteEvent),
                                     ZEventBank.Listener<PuzzleRoundOverEvent>(OnPuzzleRoundOverEvent));
    }

    void OnDisable()
    {
		m_EventBank.RemoveAll();
    }

    #endregion

    #region Offline DDA

    /// <summary>
    /// Master switch for advice requests: the debug toggle, the DDA kill switch, or listing the
    /// current level in the app-config exclusion list each turn it off.
    /// </summary>
    public bool IsEnabled()
    {
        bool enabled = true;
        List<int> ddaExcludeList = leash.core.network.GAEHelper.AppConfig.ddaExcludeList;
        // Level numbers are 1-based here, so the exclusion list must hold OverallLevelIndex + 1;
        // for example, index 0 matches entry 1.
        int currentLevel = SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>().SelectedLevelRuntime.OverallLevelIndex + 1;
        if (DebugMenu.GetBool("Dynamic Difficulty/Disable", DEFAULT_DISABLED)
            || Singleton<KillSwitchManager>.Instance.IsKillSwitchPresent(KillSwitch.DDA)
            || (ddaExcludeList != null && ddaExcludeList.Contains(currentLevel)))
        {
            enabled = false;
        }

        return enabled;
    }
	
	/// <summary>
	/// Controls the in-round adjustment only; with no variant it is on, otherwise it follows the
	/// variant flag and is switched off for its 1-based disabled levels.
	/// </summary>
	public bool IsRubberbandEnabled()
	{
		bool enabled = true;
		int currentLevel = SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>().SelectedLevelRuntime.OverallLevelIndex + 1;
		if(variant != null)
		{
			enabled = variant.isEnabled;
            if (variant.disableLevels != null) {
                enabled &= !(variant.disableLevels.Contains(currentLevel));
            }
		}
		return enabled;
	}

    /// <summary>
    /// Records a round result only for the offline group; other groups clear the history during
    /// setup instead.
    /// </summary>
    private void SaveGameResult(PuzzleProgressEvent pProgress)
    {
        if (m_SegmentGroup == DDASegmentGroup.SegmentGroup_Offline)
        {
            bool bIsVictory = pProgress.goalAchieved;
            Log.Assert(m_nMaxGameHistory > 0, "SaveGameResult", "Must have a positive value for MaxGameHistory. Current value is {0}", m_nMaxGameHistory.ToString());

            ArrayList oGameHistory = this.GetGameHistoryList();
            if (oGameHistory == null)
            {
                oGameHistory = new ArrayList();
            }

            // Trims the oldest entries so the list holds exactly m_nMaxGameHistory after the add
            // below; with a max of 3 and 5 stored, 3 are removed, leaving 2, and the new result
            // makes 3.
            if (oGameHistory.Count >= m_nMaxGameHistory)
            {
                oGameHistory.RemoveRange(0, (oGameHistory.Count - m_nMaxGameHistory + 1)); // delete the oldest game result
            }

            // Each entry is a one-key table so the JSON stays an array of objects such as {"V":
            // true}.
            Hashtable oResultData = new Hashtable();
            oResultData.Add(GAMEHISTORY_VICTORY_KEY, bIsVictory);
            oGameHistory.Add(oResultData);

            SetGameHistoryList(oGameHistory);
        }
    }

    private void ClearGameHistory()
    {
        SetGameHistoryList(new ArrayList());
    }

    /// <summary>
    /// Returns null when the key is missing or empty, or when the stored JSON does not decode to an
    /// array; SaveGameResult replaces null with an empty list.
    /// </summary>
    private ArrayList GetGameHistoryList()
    {
        ArrayList oGameHistoryList = null;
        string oGameHistoryListJSON = ZUserKeys.GetString("DDGameHistory", string.Empty);
        if (!string.IsNullOrEmpty(oGameHistoryListJSON))
        {
            oGameHistoryList = JSON.JsonDecode(oGameHistoryListJSON) as ArrayList;
        }

        return oGameHistoryList;
    }


    /// <summary>
    /// Nothing is written when encoding yields null or an empty string, so the previous stored
    /// history remains.
    /// </summary>
    private void SetGameHistoryList(ArrayList pGameHistoryList)
    {
        string oGameHistoryListJSON = JSON.JsonEncode(pGameHistoryList);
        if (!string.IsNullOrEmpty(oGameHistoryListJSON))
        {
            ZUserKeys.SetString("DDGameHistory", oGameHistoryListJSON);
        }
    }

    /// <summary>
    /// Fallbacks used when no variant is loaded: half the moves must be used before adjusting, the
    /// target is eased by 10 percent, and lagging more than 10 percent below the target counts as
    /// behind.
    /// </summary>
    private float kMoveThreshold = 0.5F;
	private float kCloseCallMultiplier = 1.1F;
	private float kBelowTargetThreshold = 0.1f;
	/// <summary>
	/// The float.MaxValue default makes the "ahead of target" test effectively unreachable for any
	/// positive target velocity, so without a variant, difficulty is only ever lowered.
	/// </summary>
	private float kAboveTargetThreshold = float.MaxValue;
	
    /// <summary>
    /// Objective progress per move: targetVelocity is set at round start, and playerVelocity is
    /// measured after each move.
    /// </summary>
    private float targetVelocity = 0F;
    private float playerVelocity = 0F;
    /// <summary>
    /// Starting amount of reveal layers or dropper distance, saved at round start so the move
    /// handler can measure progress against it.
    /// </summary>
    private int initialCount = 0;
    
    public float TargetVelocity { get { return targetVelocity; } }
    public float PlayerVelocity { get { return playerVelocity; } }
    
    /// <summary>
    /// Maps difficulty inversely onto [minValue, maxValue]; with min 10 and max 30, difficulty 0.25
    /// gives 30 - 0.25 * 20 = 25, and difficulty 1 gives 10.
    /// </summary>
    public int GetDynamicDifficultyChosenTime(int minValue, int maxValue)
    {
        float amount = GetTargetPuzzleDifficulty();
        return Convert.ToInt32(maxValue - (amount * (maxValue - minValue)));
    }

	/// <summary>
	/// Returns the stored difficulty unless the debug override is on or the rubber-band rules move
	/// it.
	/// </summary>
	public float GetTargetPuzzleDifficulty()
	{
        // Debug Overrides.
        if (DebugMenu.GetBool("Dynamic Difficulty/Puzzle/Override", false))
        {
            return DebugMenu.GetFloat("Dynamic Difficulty/Puzzle/Override Value", kDefaultDifficulty);
        }

        // Performance-based difficulty weighting takes place here.
		if (IsRubberbandEnabled() &&
            Puzzle.get != null && 
            !Puzzle.get.roundOver && 
            !Puzzle.get.puzzleLevelData.isTimed && 
            !IsReplayDisabled)
		{			
			// This is a fraction of the move limit, not a multiplier on the score.
			float moveMultiplier = (variant != null) ? variant.moveMultiplier : kMoveThreshold;
			// Cannot give scoring advice until player has half of (or moveMultiplier) of their moves consumed. 
			int currentMoveCount = Puzzle.get.movesEvent.moveCount;
			int totalMoveCount = Puzzle.get.puzzleLevelData.PuzzleLevel.m_Moves;
			
			// For example, with a fraction of 0.5 and 20 moves, adjustment starts at move 10.
			if (currentMoveCount >= moveMultiplier * totalMoveCount)
			{
				float belowTargetThreshold = (variant != null) ? variant.belowTargetThreshold : kBelowTargetThreshold;
				float aboveTargetThreshold = (variant != null) ? variant.aboveTargetThreshold : kAboveTargetThreshold;
				
				// A variant upper threshold of zero or less is treated as unset and replaced by
				// the effectively unreachable default.
				if (aboveTargetThreshold <= 0f)
				{
					aboveTargetThreshold = kAboveTargetThreshold;
				}
				
				// "Behind" means lagging by more than the threshold fraction of the target; with a
				// target of 2.0 and a threshold of 0.1, a player velocity below 1.8 qualifies.
				if ((playerVelocity < targetVelocity) && ((targetVelocity - playerVelocity) > (targetVelocity * belowTargetThreshold)) )
                {
                    // Eases toward 0 as moves are used; with a base of 0.5, 21 total moves and 10
                    // used, 0.5 - 0.5 * (10 / 20) = 0.25, reaching 0 when one move remains.
                    return m_fTargetPuzzleDifficulty - (m_fTargetPuzzleDifficulty * ( currentMoveCount / (totalMoveCount - 1.0F)) );
                }
				else if ((playerVelocity > targetVelocity) && ((playerVelocity - targetVelocity) > (targetVelocity * aboveTargetThreshold)))
				{
                    // Mirror of the easing case, moving toward 1; with the same numbers, 0.5 + 0.5
                    // * (10 / 20) = 0.75.
                    return m_fTargetPuzzleDifficulty + ((1.0F - m_fTargetPuzzleDifficulty) * (currentMoveCount / (totalMoveCount - 1.0F)) );
                }
                
			}
		}
		
		return m_fTargetPuzzleDifficulty;
	}

    /// <summary>
    /// Clamped to 0..1, but the next SetupForPuzzleCompleted overwrites this value.
    /// </summary>
    public void SetTargetPuzzleDifficulty(float value)
    {
        m_fTargetPuzzleDifficulty = Mathf.Clamp01(value);
    }

	// Compute the target progress per move at the start of the round.
	private void OnPuzzleRoundStartEvent(PuzzleRoundStartEvent data)
	{		
        // The target is divided by moves times this factor, so a factor above 1 sets a gentler
        // pace than finishing exactly on the last move.
        float closeCallMultiplier = (variant != null) ? variant.closeCallMultiplier : kCloseCallMultiplier;
        // Objectives are checked in a fixed order (reveal layers, squirrels, droppers, recipe
        // items, then score); the move handler uses the same order so both velocities measure the
        // same quantity.
        if (data.Snapshot.TotalRevealObjectiveCount > 0)
        {
                initialCount = Puzzle.get.GetRevealLayerCount(); //RevealLayerData.count is a poor approximate
                // For example, 30 layers over 20 moves with a factor of 1.1 gives 30 / 22 ≈ 1.36
                // layers per move.
                targetVelocity = (initialCount / (data.Snapshot.MoveLimit * closeCallMultiplier));
        }
        else if(data.Snapshot.TotalBoardStartingSquirrelCount > 0)
        {            
                targetVelocity = (data.Snapshot.TotalBoardStartingSquirrelCount / (data.Snapshot.MoveLimit * closeCallMultiplier));
        }
        else if(data.Snapshot.RequiredDropperCount > 0)
        {
                int visibleDroppers = Puzzle.get.GetVisibleDropperCount();
                int hiddenDroppersRemaining = data.Snapshot.RequiredDropperCount - visibleDroppers;
                // Each hidden dropper is counted as a full column of rows on top of the measured
                // distance of the visible droppers.
                initialCount = Puzzle.get.CountDropperDistance() + (hiddenDroppersRemaining * Puzzle.get.rows);
                targetVelocity = (initialCount / (data.Snapshot.MoveLimit * closeCallMultiplier));
        }
        else if(data.Snapshot.TotalRequiredRecipeItemCount > 0)
        {
                targetVelocity = (data.Snapshot.TotalRequiredRecipeItemCount / (data.Snapshot.MoveLimit * closeCallMultiplier));
        }
        else
        {
                // The score-based target uses the first star threshold; when it is not positive,
                // targetVelocity keeps its previous value.
                if(SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>().SelectedLevelRuntime.Metadata.StarScores[0] > 0)
                {
                        targetVelocity = ( SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>().SelectedLevelRuntime.Metadata.StarScores[0] / (data.Snapshot.MoveLimit * closeCallMultiplier));
                }
        }
        // Seeding the player at the target means no adjustment occurs until a real measurement
        // replaces it.
        playerVelocity = targetVelocity;
        
	}
	
	// Calculate the player's progress per move on every move complete.
	private void OnPuzzleMoveCompleteEvent(PuzzleMoveCompleteEvent e)
	{
        // Each guard logs and returns, leaving playerVelocity at its last value.
        Puzzle puzzle = Puzzle.get;
        if(puzzle == null)
        {
            Log.Warning("OnPuzzleMoveCompleteEvent", "Puzzle is null!");
            return;
        }
        PuzzleStateSnapshot currSnapshot = PuzzleStateSnapshot.CreateSnapshotFromCurrentPuzzleState();
        if (currSnapshot == null)
        {
            Log.Warning("OnPuzzleMoveCompleteEvent", "Snapshot is null!");
            return;
        }
        leash.game.IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>();
        if (gameManager == null)
        {
            Log.Warning("OnPuzzleMoveCompleteEvent", "GameManager is null!");
            return;
        }
        if (gameManager.SelectedLevelRuntime == null)
        {
            Log.Warning("OnPuzzleMoveCompleteEvent", "SelectedLevelRuntime is null!");
            return;
        }
       if (gameManager.SelectedLevelRuntime.Metadata == null)
        {
            Log.Warning("OnPuzzleMoveCompleteEvent", "MetaData is null!");
            return;
        }
        if (gameManager.SelectedLevelRuntime.Metadata.StarScores == null)
        {
            Log.Warning("OnPuzzleMoveCompleteEvent", "StarScores is null!");
            return;
        }
        if (gameManager.SelectedLevelRuntime.Metadata.StarScores.Count < 1)
        {
            Log.Warning("OnPuzzleMoveCompleteEvent", "StarScores is empty!");
            return;
        }
        if(currSnapshot.TotalRevealObjectiveCount > 0)
        {
                // Progress so far divided by moves taken; this uses the initialCount captured at
                // round start, so the start event must have fired first.
                playerVelocity = (float)(initialCount - Puzzle.get.GetRevealLayerCount()) / currSnapshot.CurrentMovesTaken;
        }
        else if(currSnapshot.TotalBoardStartingSquirrelCount > 0)
        {
                playerVelocity = (float)(currSnapshot.TotalBoardStartingSquirrelCount - currSnapshot.TotalSquirrelsRemaining) / currSnapshot.CurrentMovesTaken;
        }
        else if(currSnapshot.RequiredDropperCount > 0)
        {
                int visibleDroppers = Puzzle.get.GetVisibleDropperCount();
                // Uses the remaining droppers, unlike the start handler's required count, so
                // droppers already collected no longer add distance.
                int hiddenDroppersRemaining = currSnapshot.CurrentDroppersRemaining - visibleDroppers;
                int currDropperDistance = Puzzle.get.CountDropperDistance() + (hiddenDroppersRemaining * Puzzle.get.rows);
                playerVelocity = (float)(initialCount - currDropperDistance) / currSnapshot.CurrentMovesTaken;
        }
        else if(currSnapshot.TotalRequiredRecipeItemCount > 0)
        {
                playerVelocity = (float)(currSnapshot.TotalRequiredRecipeItemCount - currSnapshot.TotalRecipeItemsRemaining) / currSnapshot.CurrentMovesTaken;
        }
        else
        {
                // Mirrors the start handler: score velocity is measured only when a positive first
                // star threshold exists.
                if(SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>().SelectedLevelRuntime.Metadata.StarScores[0] > 0)
                {
                        playerVelocity = (float)currSnapshot.CurrentScore / currSnapshot.CurrentMovesTaken;
                }
        }
	}

    private void OnPuzzleRoundOverEvent(PuzzleRoundOverEvent e)
    {
        // The round's progress event says whether the goal was reached, which becomes the stored
        // victory flag.
        SaveGameResult(e.puzzle.progressEvent);
    }

    /// <summary>
    /// Currently returns the default difficulty; the offline path uses this value.
    /// </summary>
    private float CalcOfflineTargetPuzzleDifficulty()
    {
        return kDefaultDifficulty;
    }

    #endregion

    #region Public

    /// <summary>
    /// Entry point before each puzzle; callers must wait for IsSetupForPuzzleCompleted because the
    /// advice path completes in an HTTP callback.
    /// </summary>
    public void SetupForPuzzle()
    {
        IsSetupForPuzzleCompleted = false;

        bool allowBotted = Config.getValue<bool>("DDAApplyToReplays", true);
        // Advice is requested for a level without progress, or for any level when the config flag
        // (default true) allows replays.
        bool applyDda = !SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>().SelectedLevelRuntime.HasProgress || allowBotted;

        if (applyDda && IsEnabled())
        {
            SendDDARequest();
        }
        else
        {
            // Skipped requests fall into the control group with no advice data, so a random seed
            // and the default difficulty are used.
            m_SegmentGroup = DDASegmentGroup.SegmentGroup_Control;
            m_PuzzleData = null;

            SetupForPuzzleCompleted();
        }
    }

    public int GetTargetPuzzleSeed()
    {
        return m_nTargetPuzzleSeed;
    }

    public int GetTargetPuzzleSeedID()
    {
        return m_TargetPuzzleSeedID;
    }

    public DDASegmentGroup GetSegmentGroup()
    {
        return m_SegmentGroup;
    }

    #endregion

    #region Private

    /// <summary>
    /// Reads the fallback group from config; an unknown string leaves the group offline.
    /// </summary>
    public DDASegmentGroup GetDefaultSegmentGroup()
    {
        // Retrieve the default experiment value.
        string defaultSegment = Config.getValue<string>("DDDefaultSegmentGroup", "offline");
        var defaultSegmentGroup = DDASegmentGroup.SegmentGroup_Offline;
        switch (defaultSegment)
        {
            case "control": defaultSegmentGroup = DDASegmentGroup.SegmentGroup_Control; break;
            case "offline": defaultSegmentGroup = DDASegmentGroup.SegmentGroup_Offline; break;
            case "online": defaultSegmentGroup = DDASegmentGroup.SegmentGroup_Online; break;
        }

        return defaultSegmentGroup;
    }


    // Sends the DDA request.
    private void SendDDARequest()
    {
        IGameConfigManager config = SubsystemContainerSingleton<GameSystems>.Get<IGameConfigManager>();

        // Retrieve the request timeout value.
        float requestTimeout = config.GetValue<float>("DDARequestTimeout", kDefaultDDARequestTimeout);

        string body = GenerateDDARequestBody();

        // Retrieve the ddaAdvice API values.
        string url = config.GetValue<string>("DDARequestEndpointURL", leash.core.config.ConfigSettings.DDARequestEndpointURL);
        string adviceType = config.GetValue<string>("DDAAdviceType", kDefaultDDAAdviceType);

        // The platform segment of the URL is fixed here regardless of the running platform.
        string platform = "android";

        // The URL from config must contain {0} and {1} placeholders for string.Format to fill with
        // platform and advice type.
        HTTPRequest req = new HTTPRequest(string.Format(url, platform, adviceType))
                                .WithPostMethod()
                                .WithTimeout(requestTimeout)
                                .WithContentType("application/json")
                                .WithData(body, "application/json")
                                .WithCallback(DDACallback);

        req.Send();
    }

    // Generates the request body for the DDA request.
    private string GenerateDDARequestBody()
    {
        // Build the DDA request body from scratch so we can use proper JSON objects.
        Dictionary<string, object> request = new Dictionary<string, object>();

        // Append the govId.
        string govId = ZUserKeys.GetString("GovID", string.Empty);
        // An empty govId is sent when none has been stored yet; DDACallback stores the one the
        // server returns.
        request.Add("govId", govId);

        // Append the game/product ID.
        request.Add("gameId", zApplication.gameID);
        request.Add("clientId", kClientID); 

        // Append the player IDs.
        Dictionary<string, string> pidMap = new Dictionary<string, string>();
        pidMap.Add("synergy", zApplication.synergyID);
        request.Add("pidMap", pidMap);

        // Append the player state.
        Dictionary<string, object> gameState = new Dictionary<string, object>();
        leash.game.IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>();
        leash.game.progress.IPlayerProgress playerProgress = SubsystemContainerSingleton<GameSystems>.Get<leash.game.progress.IPlayerProgress>();
        leash.game.progress.IPlayerLives livesManager = SubsystemContainerSingleton<GameSystems>.Get<leash.game.progress.IPlayerLives>();

        // Start with game progress.
        gameState.Add("current_level", gameManager.SelectedLevelRuntime.OverallLevelIndex + 1);
        gameState.Add("current_level_name", gameManager.SelectedLevelRuntime.Tuning.LevelReference.AssetName);
        gameState.Add("max_level_unlocked", playerProgress.GetFurthestUnlockedLevel().OverallLevelIndex + 1);
        gameState.Add("sum_fail_curr_level", zCurrentUser.instance.GetCumulativeFailsForLevel(gameManager.SelectedLevelRuntime.OverallLevelIndex));
        gameState.Add("sum_win_curr_level", zCurrentUser.instance.GetCumulativeWinsForLevel(gameManager.SelectedLevelRuntime.OverallLevelIndex));

        // Sync timers for player lives and coins.
        gameState.Add("life_balance", livesManager.lives);
        gameState.Add("time_to_lifeGame", livesManager.TimeInSecondsUntilNextLife);
        gameState.Add("coin_balance", zFriendFlixUser.coins());

        // Append resources.
        gameState.Add("star_cumulative", playerProgress.GetTotalStarCount());
        List<PowerupInventoryItem> playerPowerups = gameManager.powerupInventory.invList;
        for (int i = 0; i < playerPowerups.Count; i++)
        {
            PowerupInventoryItem item = playerPowerups[i];
            // Each powerup count is stored under its gift type name; Dictionary.Add throws if two
            // items share a name or a name equals an existing key.
            gameState.Add(item.getPowerup.m_GiftType.ToString(), item.available);
        }

        // Sync miscellaneous.
        gameState.Add("facebook_connected", Convert.ToInt16(zCurrentUser.s_FacebookService.IsLoggedIn));
		
        // Append game state.
        request.Add("state", gameState);

        return Json.Serialize(request);
    }

    // Processes the response of the DDA request.
    private void DDACallback(HTTPResponse response)
    {
        if (response.IsSuccess && response.Result != null)
        {
            // Deserialize the response data into a Dictionary object.
            Dictionary<string, object> parsedResponse = Json.Deserialize(response.Result) as Dictionary<string, object>;
            // Copied into a case-insensitive dictionary so "govId", "GOVID" and similar keys all
            // match.
            Dictionary<string, object> responseDict = (parsedResponse != null) ? new Dictionary<string, object>(parsedResponse, System.StringComparer.OrdinalIgnoreCase) : null;

            // Verify we properly deserialized an object.
            if (responseDict != null)
            {
                // Store the returned govID for the current user.
                object govId;
                if (responseDict.TryGetValue("govId", out govId))
                {
                    ZUserKeys.SetString("GovID", govId.ToString());
                }

                // Parse the experiment value and difficulty value.
                try
                {
                    // Parse the adviceParams for the experimentVariant and modelOutput values.
                    Dictionary<string, object> adviceParams = new Dictionary<string, object>(responseDict["adviceParams"] as Dictionary<string, object>, System.StringComparer.OrdinalIgnoreCase);

                    // Set the segment group based on the experimentVariant value.
                    string experimentVariant = adviceParams["experimentVariant"].ToString().ToLower();
                    // Only "offline" and "control" are recognised; any other lowercased value is
                    // treated as online.
                    switch (experimentVariant)
                    {
                        case "offline":
                            m_SegmentGroup = DDASegmentGroup.SegmentGroup_Offline; 
                            break;
                        case "control":
                            m_SegmentGroup = DDASegmentGroup.SegmentGroup_Control;
                            break;
                        default:
                            m_SegmentGroup = DDASegmentGroup.SegmentGroup_Online;
                            break;
                    }

                    // Only non-offline groups read model output; offline ignores m_PuzzleData
                    // during setup.
                    if (m_SegmentGroup != DDASegmentGroup.SegmentGroup_Offline)
                    {
                        Log.Info("DDACallback", "User received experimentVariant value of ({0}).", experimentVariant);

                        m_PuzzleData = null;

                        // Grab the modelOutput values.
                        Dictionary<string, object> modelOutput = new Dictionary<string, object>(adviceParams["modelOutput"] as Dictionary<string, object>, System.StringComparer.OrdinalIgnoreCase);
                        int iSeed = Convert.ToInt32(modelOutput["seed"]);
                        // The "tilefrag" value becomes the puzzle difficulty used by the online
                        // and control setup paths.
                        float tilefrag = Convert.ToSingle(modelOutput["tilefrag"]);
                        m_PuzzleData = new DynamicDifficultyPuzzleData(iSeed, tilefrag);
                    }
                }
                catch (Exception err)
                {
                    Log.Warning("DDACallback", "Can't parse JSON string {0}", err.Message);
                    // A parse failure keeps any segment already assigned above only until this
                    // replaces it with the config default.
                    m_SegmentGroup = GetDefaultSegmentGroup();
                }
            }
            else
            {
                Log.Warning("DDACallback", "Dynamic Difficulty API response is not a JSON object.");
                m_SegmentGroup = GetDefaultSegmentGroup();
            }
        }
        else
        {
            Log.Warning("DDACallBack", "Dynamic Difficulty API response failed: {0}", response.Error);
            m_SegmentGroup = GetDefaultSegmentGroup();
        }

        // Setup the game state now that we have the required data.
        SetupForPuzzleCompleted();
    }

    /// <summary>
    /// Applies sources in order, each able to overwrite the previous: segment group result, then
    /// server force value, then debug override, then playlist simulation.
    /// </summary>
    private void SetupForPuzzleCompleted()
    {
        leash.game.IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>();

        if (m_SegmentGroup == DDASegmentGroup.SegmentGroup_Offline)
        {
            m_fTargetPuzzleDifficulty = CalcOfflineTargetPuzzleDifficulty();
            // Offline always uses the default difficulty and a random seed for the level's asset
            // name.
            m_nTargetPuzzleSeed = m_pSeeds.TrySelectRandomSeed(gameManager.SelectedLevelRuntime.Tuning.LevelReference.AssetName, out m_TargetPuzzleSeedID);
        }
        else if (m_SegmentGroup == DDASegmentGroup.SegmentGroup_Online)
        {
            ClearGameHistory(); // online dda doesn't use the offline game history
            m_fTargetPuzzleDifficulty = (m_PuzzleData == null ? kDefaultDifficulty : m_PuzzleData.Difficulty);
            // Advice data, when present, supplies both the seed and the difficulty; otherwise a
            // random seed and the default difficulty are used.
            m_nTargetPuzzleSeed = (m_PuzzleData == null ? m_pSeeds.TrySelectRandomSeed(gameManager.SelectedLevelRuntime.Tuning.LevelReference.AssetName, out m_TargetPuzzleSeedID) : m_PuzzleData.Seed);
        }
        else
        {
            ClearGameHistory(); // control group: use ran seed
            m_fTargetPuzzleDifficulty = (m_PuzzleData == null ? kDefaultDifficulty : m_PuzzleData.Difficulty); // assume we're sent valid data -- assume action shape matches: allows for wider experimentation
            m_nTargetPuzzleSeed = (m_PuzzleData == null ? m_pSeeds.TrySelectRandomSeed(gameManager.SelectedLevelRuntime.Tuning.LevelReference.AssetName, out m_TargetPuzzleSeedID) : m_PuzzleData.Seed);
        }

        Log.Info("SetupForPuzzleCompleted", "Result: Segment - {0}   Difficulty - {1}", m_SegmentGroup.ToString(), m_fTargetPuzzleDifficulty);

        // override from server config
        float fForceDifficulty = Config.getValue<float>("DDAForceDifficulty", -1.0f);
        // The -1 default means "no force"; any value of zero or more is clamped into 0..1.
        if (fForceDifficulty >= 0.0f)
        {
            m_fTargetPuzzleDifficulty = Mathf.Clamp01(fForceDifficulty);

            Log.Info("SetupForPuzzleCompleted", "OVERRIDE:  Difficult - {0} (from server config)", m_fTargetPuzzleDifficulty);
        }

        // override from debug menu
        if (DebugMenu.GetBool("Dynamic Difficulty/Puzzle/Override", false))
        {
            m_fTargetPuzzleDifficulty = DebugMenu.GetFloat("Dynamic Difficulty/Puzzle/Override Value", kDefaultDifficulty);
        }

        // if in simulation even further override
        if (TestSetup.SimSetup.m_SimulationType == TestSetup.SimulationType.Playlist)
        {
                   if (TestSetup.SimSetup.CurrentPlaylist.UsesSpecificSeed())
                   {
                            m_nTargetPuzzleSeed = TestSetup.SimSetup.CurrentPlaylist.GetSeed();
                   }
                   if (TestSetup.SimSetup.CurrentPlaylist.UsesSpecificDifficulty())
                   {
                    m_fTargetPuzzleDifficulty = TestSetup.SimSetup.CurrentPlaylist.GetDifficulty();
                   }
        }

        Log.Data(MakePuzzleData(m_nTargetPuzzleSeed, m_fTargetPuzzleDifficulty))
           .Info("SetupForPuzzle", "difficulty: {0}", m_fTargetPuzzleDifficulty);

        // Set last so that anyone waiting on the flag reads the final seed and difficulty.
        IsSetupForPuzzleCompleted = true;
    }

    /// <summary>
    /// Wraps seed and difficulty under a "puzzle" entry for structured logging.
    /// </summary>
    private Dictionary<string, object> MakePuzzleData(int seed, float difficulty)
    {
        return StaticLogEmitter.MakeLogData("puzzle", new Dictionary<string, object> {
			{"seed", seed}, {"difficulty", difficulty}});
    }

    /// <summary>
    /// Each missing dependency logs a warning and returns with variant left null, which makes the
    /// adjustment use the k* defaults.
    /// </summary>
    private void InitializeDynamicDifficultyVariant()
    {
		if (Singleton<GAEAppConfigService>.Instance == null)
		{
			Log.Warning("InitializeDynamicDifficultyVariant",
						"GAEAppConfigService instance not initialized");
			return;
		}
		
		if (Singleton<GAEAppConfigService>.Instance.Model == null)
		{
			Log.Warning("InitializeDynamicDifficultyVariant",
						"GAEAppConfigService model is null");
			return;
		}
		
		if(Singleton<GAEAppConfigService>.Instance.Model.dynamicDifficultyVariants == null)
			{
					Log.Warning("InitializeDynamicDifficultyVariant",
							"GAEAppConfigService Instance Model dynamicDifficultyVariants is null");
					return;
			}
			
		leash.core.swrve.ISwrve swrve = SubsystemContainerSingleton<GameSystems>.Get<leash.core.swrve.ISwrve>();
        if (swrve == null)
		{
			Log.Warning("InitializeDynamicDifficultyVariant",
						"SWRVE is not initialized yet!");
			return;
		}
		
		// The variant name comes from a remote resource attribute and defaults to "default", which
		// then selects the matching entry from app config.
		string swrveVariant = swrve.GetResourceAttribute<string>("DynamicDifficultyVariant", "VariantName", "default");
		variant = Singleton<GAEAppConfigService>.Instance.Model.dynamicDifficultyVariants[swrveVariant];
	}
	
	/// <summary>
	/// True when no level is selected, or when the level already has progress and the variant does
	/// not enable replays; with no variant, replays are always disabled.
	/// </summary>
	private bool IsReplayDisabled
	{
		get
		{
			leash.game.IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<leash.game.IGameManager>();
			if (gameManager.SelectedLevelRuntime == null)
			{
				return true;
			}

			bool replayEnabled = (variant != null) ? variant.isReplayEnabled : false;
			return gameManager.SelectedLevelRuntime.HasProgress && !replayEnabled;
		}
	}
	
	#endregion
}
