/*
 * Drives the in-puzzle heads-up display: it shows moves or time left, a score that counts upward,
 * objective panels, powerup buttons and end-of-round alerts. OnEnable publishes the instance
 * through the static get and subscribes to puzzle events; those handlers store the values that
 * arrive. Update then eases the shown score toward the real score and runs the final-moves fade
 * and pulse effects. Start builds powerup buttons and star markers from the current level and
 * inventory. Objective HUD objects are built lazily when the objective manager reports more active
 * objectives than the pool holds, and a type-to-index map records where flyup effects should land.
 */
using Assets.Pets.Scripts.Puzzle.AutoPlay;
using com.ea.pets.model;
using leash.core.events;
using leash.core.subsystems;
using leash.game;
using leash.game.ui;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using zUnityExtension;

public class UIGameHUD : MonoBehaviour
{
    private const string kScore = "Score";
    /// <summary>
    /// Assigned in OnEnable and cleared in OnDisable, so it is null whenever no HUD is enabled.
    /// </summary>
    public static UIGameHUD get { get; private set; }
    private const string k_AnimateObjectivesOut = "AnimateOut";
    private const string k_AnimateOBjectivesIn = "AnimateIn";

    [Header("General")]
    public GameObject m_MovesAddTarget;
    public GameObject m_MovesBoughtFX;
    public GameObject m_CollectibleHUD;
    public UIObjectiveHUD m_WaveGoal;
    public UIObjectiveHUD[] m_Goals;
    public TMPro.TextMeshProUGUI m_UnityMoves;
    /// <summary>
    /// Keyed by powerup inventory ID; Start fills it with one entry for each purchasable powerup
    /// button it builds.
    /// </summary>
    public Dictionary<string, GameObject> PowerupMap { get; private set; }
    public Transform MovesLeftRewardTransform { get; set; }
    public GameObject m_ExtraMovesTarget;

    [Header("Final Moves UI Pulse and Fade")]
    public int m_FinalMovesLimit;
    public float m_MoveCountAlphaFadeTime;
    public float m_MoveCountMinAlpha;
    public float m_MoveCountPulseTime;
    public float m_MoveCountMinScale;
    public float m_MoveCountMaxScale;
    public float m_PowerupPulseTime;
    public float m_PowerupMinScale;
    public float m_PowerupMaxScale;

    public Animator m_MovesPurchasedAnimator;
    public Animator m_ObjectiveListAnimator;

    [Header("Objective System")]
    public GameObject m_ObjectiveHUDPrefab;
    public GameObject m_ScoreObjectivePrefab;
    public Transform m_ScoreObjectivePosition;
    public GameObject m_KatieMeter;
    public Transform m_KatieMeterPosition;
    public float m_ScoreTweenTime = 1.0f;
    public float m_MeterAngle = 240;
    [Header("Progress")]
    public UIMeterMarker[] m_StarMarkers;

    [Header("Rendering")]
    public float m_Depth = 5;

    [Header("Puzzle Anchors")]
    public Transform m_TopHUDBottomLeft;
    public Transform m_AnchorPuzzleTopRight;
    public Transform m_AnchorPuzzleBottomLeft;
    public Transform m_AnchorOutOfMovesDisplay;

    [Header("Power-ups")]
    public List<Transform> m_Powerups;
    public GameObject m_PowerupPrefab;

    [Header("Objective")]
    public Transform[] m_ObjectiveTarget;
    public GameObject m_ObjectiveFlyupFX;
    [Header("General")]
    public List<GameObject> m_PowerupDisable;

    public TMPro.TextMeshProUGUI m_DebugPuzzleNameLabel;

    #region ViewPortPuzzleExtents
    /// <summary>
    /// Each anchor is projected through the HUD camera. Top and Right share the top-right anchor
    /// and differ only in which component the caller reads.
    /// </summary>
    public Vector2 viewPortPuzzleTop { get { return HUDCam.WorldToViewportPoint(m_AnchorPuzzleTopRight.position); } }
    public Vector2 viewPortPuzzleBottom { get { return HUDCam.WorldToViewportPoint(m_AnchorPuzzleBottomLeft.position); } }
    public Vector2 viewPortPuzzleRight { get { return HUDCam.WorldToViewportPoint(m_AnchorPuzzleTopRight.position); } }
    public Vector2 viewPortPuzzleLeft { get { return HUDCam.WorldToViewportPoint(m_AnchorPuzzleBottomLeft.position); } }
    #endregion
    #region extern_gui_components

    public UIPrefabHelper m_MoveAlert;
    #endregion

    #region orange_throne_event_swapping
    public List<GameObject> m_HideForOrangeThroneLevel = null;
    public List<GameObject> m_ShowForOrangeThroneLevel = null;
    #endregion

    public Camera HUDCam { get; private set; }

    /// <summary>
    /// Records whether the alert was last requested, so the alert is built or cleared only when
    /// this state changes.
    /// </summary>
    bool m_AlertShowing = false;
    private ZEventBank m_EventBank;
    private int m_MovesLeft;

    public bool IsClickable { get; set; }
    /// <summary>
    /// Pausing is refused during multi-touch and before the intro-complete presentation event has
    /// set m_IsRoundStarted.
    /// </summary>
    public void PauseGame()
    {
        // Don't allow pausing if we're dragging something around
        if(Input.touchCount > 1)
        {
            return;
        }
        if (IsClickable && m_IsRoundStarted)
        {
            Puzzle.get.Pause();
        }
    }

    /// <summary>
    /// If no objective of this type has been mapped, its entry keeps the default of 0, so the first
    /// target is used. An index outside the target array also falls back to slot 0.
    /// </summary>
    public Transform GetFlyTarget(Objective.Types type)
    {
        int index = m_ObjectiveToTargetMap[(int)type];
        if (index < 0 || index >= m_ObjectiveTarget.Length)
            index = 0;
        return m_ObjectiveTarget[index];
    }

    /// <summary>
    /// Extra moves fly to the moves counter. Any other gift type flies to the i-th powerup slot
    /// transform, where i is the position of the first built button whose powerup has that gift
    /// type. The result is null when nothing matches.
    /// </summary>
    public DooberTarget GetDooberTarget(zFriendFlixUser.GiftTypes type)
    {
        if (type == zFriendFlixUser.GiftTypes.ExtraMoves)
        {
            return new DooberTarget(m_MovesAddTarget.transform, true);
        }
        else
        {
            for (int i=0; i < m_PowerupInstances.Count; ++i)
            {
                if(m_PowerupInstances[i].inventory.getPowerup.m_GiftType == type)
                {
                    return new DooberTarget(m_Powerups[i], true);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Picks the environment's scene camera when one is set, otherwise the main camera. The HUD
    /// canvas is then bound to that camera and placed 12.5 units beyond its near clip plane, and
    /// the camera is kept for the viewport projections.
    /// </summary>
    void Awake()
    {
        IsClickable = true;
        Camera cam = Camera.main;
        ZEnvironment environment = ZEnvironment.get;
        if (environment.m_SceneCamera != null)
        {
            cam = environment.m_SceneCamera;
        }

        var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
        uiGlobal.HUDCanvas.worldCamera = cam;
        uiGlobal.HUDCanvas.planeDistance = cam.nearClipPlane + 12.5f;

        HUDCam = cam;

        PowerupMap = new Dictionary<string, GameObject>();
        MovesLeftRewardTransform = null;

        m_DisplayedScore = 0;
        m_RealScore = 0;
    }

    private ScaleTweenDirection m_CurrentMoveCountScaleDirection;
    private ScaleTweenDirection m_CurrentPowerupScaleDirection;
    private float m_StartingMoveCountAlpha;
    private float m_MovesStartingFontSize;
    private float m_StartingPowerupScale;
    /// <summary>
    /// Holds only buttons for purchasable powerups, in inventory order. Every pulse and reset loop
    /// walks this list.
    /// </summary>
    private List<UIPowerup> m_PowerupInstances;

    private UIScoreObjectiveHUD m_ScoreObjectiveInstance;
    private KatieMeter m_KatieMeterInstance;
    private bool m_IsRoundStarted;
    private bool m_IsRoundOver;
    private bool m_HasFinalUiBeenReset;

    /// <summary>
    /// The displayed score chases m_RealScore. m_LerpScore is the starting value of the current
    /// tween, and mScoreInterpolation is its 0 to 1 progress.
    /// </summary>
    private int m_DisplayedScore;
    private int m_RealScore;
    private int m_LerpScore;
    private float mScoreInterpolation;

    private List<GameObject> m_ObjectiveHUDObjectPool = new List<GameObject>();
    /// <summary>
    /// One entry per objective type. Each entry holds the HUD/target index assigned in
    /// OnObjectiveUpdateHUDEvent and is read by GetFlyTarget.
    /// </summary>
    private int[] m_ObjectiveToTargetMap = new int[(int)Objective.Types.Count];

    // Use this for initialization
    void Start ()
    {
        // Registering the debug toggle calls the static handler, which reaches this HUD through
        // get. That works because OnEnable has already run before Start.
        DebugMenu.AddBool("Puzzle/Show Resource Name", false, ShowDebugPuzzleNameOptionUpdated);
        if(TestSetup.get.m_ShowPuzzleResourceName)
        {
            ShowDebugPuzzleNameOptionUpdated(true);
        }
        List<int> starScores = Puzzle.get.puzzleLevelData.PuzzleLevel.m_StarScores;
        int lastScore = 0;
        // Marker i spans from star score i-1 (or 0 for the first marker) to star score i. With
        // star scores 1000, 2500, 4000 the markers cover 0–1000, 1000–2500 and 2500–4000. The
        // level needs at least as many star scores as there are markers.
        for (int i = 0; i < m_StarMarkers.Length; ++i)
        {
            m_StarMarkers[i].gameObject.SetActive(true);
            int nextScore = starScores[i];
            m_StarMarkers[i].SetScore(lastScore, nextScore);
            lastScore = nextScore;
        }

        if(SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.IsOrangeThroneEventLevel)
        {
            if (m_HideForOrangeThroneLevel != null)
            {
                for (int i = 0; i < m_HideForOrangeThroneLevel.Count; i++)
                {
                    UIGlobal.setActiveSafe(m_HideForOrangeThroneLevel[i], false);
                }
            }

            if (m_ShowForOrangeThroneLevel != null)
            {
                for (int i = 0; i < m_ShowForOrangeThroneLevel.Count; i++)
                {
                    UIGlobal.setActiveSafe(m_ShowForOrangeThroneLevel[i], true);
                }
            }
        }

        m_PowerupInstances = new List<UIPowerup>();
        List<PowerupInventoryItem> powerups = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().powerupInventory.getInvList(false);
        // The inventory index i also chooses the slot m_Powerups[i]. Non-purchasable items leave
        // their slot empty, so m_Powerups needs at least as many entries as the inventory list.
        for (int i = 0; i < powerups.Count; ++i)
        {
            PowerupInventoryItem invItem = powerups[i];
            if (invItem.getPowerup.m_Purchaseable)
            {
                GameObject powerupObject = Prefabber.Build(m_PowerupPrefab, m_Powerups[i]);
                UIPowerup powerup = powerupObject.GetComponent<UIPowerup>();
                m_PowerupInstances.Add(powerup);
                powerup.setup(invItem);
                PowerupMap[invItem.getID] = powerupObject;
            }
        }

        // Awake sets this to null, so the moves text becomes the reward transform unless something
        // assigned one in between. The starting font size is captured only in this branch.
        if (MovesLeftRewardTransform == null)
        {
            MovesLeftRewardTransform = m_UnityMoves.transform;
            m_MovesStartingFontSize = m_UnityMoves.fontSize;
        }

        ObjectiveManager.TryInitialize();
        // These captured starting values are what ResetFinalUiValues restores after the pulse and
        // fade effects. m_Powerups must have at least one entry here.
        m_StartingMoveCountAlpha = m_UnityMoves.color.a;
        m_StartingPowerupScale = m_Powerups[0].localScale.x;
        m_CurrentMoveCountScaleDirection = ScaleTweenDirection.ToMin;
        m_CurrentPowerupScaleDirection = ScaleTweenDirection.ToMin;
    }

    private void OnEnable()
    {
        get = this;
        // A timed puzzle subscribes to timer events instead of moves events, so only one of the
        // two handlers ever feeds the counter text. When no puzzle exists yet, the moves handler
        // is chosen.
        bool isTimed = Puzzle.get != null && Puzzle.get.puzzleLevelData.isTimed;
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<PuzzleProgressEvent>(OnPuzzleProgressEvent),
            ZEventBank.Listener<PuzzlePresentationEvent>(OnPuzzlePresentationEvent),
            ZEventBank.Listener<PuzzleRoundOverEvent>(OnPuzzleRoundOverEvent),
            isTimed ? ZEventBank.Listener<PuzzleTimerEvent>(OnPuzzleTimerEvent) : ZEventBank.Listener<PuzzleMovesEvent>(OnPuzzleMovesEvent),
            ZEventBank.Listener<IncrementDisplayEvent>(OnIncrementDisplayEvent),
            ZEventBank.Listener<ObjectiveManager.ObjectiveUpdateHUDEvent>(OnObjectiveUpdateHUDEvent),
            ZEventBank.Listener<ObjectiveManager.WaveObjectiveCompleteUpdateHUDEvent>(OnWaveObjectiveCompleteUpdateHUDEvent),
            ZEventBank.Listener<ObjectiveManager.AnimateObjectiveList>(OnAnimateObjectiveList));
    }

    private void OnDisable()
    {
        get = null;
        m_EventBank.RemoveAll();
    }

    /// <summary>
    /// Restarts the tween from whatever score is on screen now. This way a new score arriving
    /// mid-tween continues smoothly instead of jumping.
    /// </summary>
    void OnPuzzleProgressEvent(PuzzleProgressEvent e)
    {
        m_RealScore = e.score;
        mScoreInterpolation = 0.0f;
        m_LerpScore = m_DisplayedScore;
    }

    void Update()
    {
        // The tween runs only while the real score is higher than the displayed one, so the
        // displayed score only counts upward. Example: with a tween time of 1, a start of 100 and
        // a target of 300, after 0.25 seconds it shows 150. The current displayed value is
        // broadcast every frame the tween runs.
        if(m_RealScore > m_DisplayedScore)
        {
            mScoreInterpolation += Time.deltaTime / m_ScoreTweenTime;
            if(mScoreInterpolation >= 1)
            {
                m_DisplayedScore = m_RealScore;
            }
            else
            {
                m_DisplayedScore = Mathf.RoundToInt(Mathf.Lerp(m_LerpScore, m_RealScore, mScoreInterpolation));
            }

            if(m_ScoreObjectiveInstance != null)
                m_ScoreObjectiveInstance.SetCurrentScore(m_DisplayedScore);

            ZEventSystem.Raise(new PuzzleScoreEvent(m_DisplayedScore));
        }

        CheckFinalMovesAnimations();
    }

    /// <summary>
    /// Once the round is over, the effects stop and the original alpha, font size and powerup scale
    /// are restored a single time, guarded by m_HasFinalUiBeenReset.
    /// </summary>
    private void CheckFinalMovesAnimations()
    {
        if (m_MovesLeft < m_FinalMovesLimit)
        {
            if (!m_IsRoundOver)
            {
                if (m_MoveCountAlphaFadeTime > 0)
                {
                    FadeMovesLeftText();
                }

                if (m_MoveCountPulseTime > 0)
                {
                    PulseMovesLeftText();
                }

                if (m_PowerupPulseTime > 0)
                {
                    PulsePowerUps();
                }
            }
            else if (!m_HasFinalUiBeenReset)
            {
                ResetFinalUiValues();
                m_HasFinalUiBeenReset = true;
            }
        }
    }

    /// <summary>
    /// The font size moves between the min and max multiples of the starting size. When a limit is
    /// reached the direction flips, so the text keeps breathing. Example: a start of 40 with
    /// multiples 0.9 and 1.1 gives a range of 36 to 44.
    /// </summary>
    private void PulseMovesLeftText()
    {
        var isFinishing = ApplyFontScalePulse(m_UnityMoves, m_MoveCountMinScale * m_MovesStartingFontSize, m_MoveCountMaxScale * m_MovesStartingFontSize, m_MoveCountPulseTime, m_CurrentMoveCountScaleDirection);

        if (isFinishing)
        {
            switch (m_CurrentMoveCountScaleDirection)
            {
                case ScaleTweenDirection.ToMin:
                    m_CurrentMoveCountScaleDirection = ScaleTweenDirection.ToMax;
                    break;
                case ScaleTweenDirection.ToMax:
                    m_CurrentMoveCountScaleDirection = ScaleTweenDirection.ToMin;
                    break;
            }
        }
    }

    /// <summary>
    /// The alpha falls to m_MoveCountMinAlpha, then rises to 1, and repeats. Example: with a fade
    /// time of 2, alpha changes by 0.5 per second, so going from 1 to a minimum of 0.5 takes one
    /// second.
    /// </summary>
    private void FadeMovesLeftText()
    {
        Color color = m_UnityMoves.color;
        float alphaToChange = Time.deltaTime / m_MoveCountAlphaFadeTime;
        if (m_FadingOutMovesCount)
        {
            color.a -= alphaToChange;
            if (color.a <= m_MoveCountMinAlpha)
            {
                color.a = m_MoveCountMinAlpha;
                m_FadingOutMovesCount = false;
            }
        }
        else
        {
            color.a += alphaToChange;
            if (color.a >= 1)
            {
                color.a = 1;
                m_FadingOutMovesCount = true;
            }
        }
        m_UnityMoves.color = color;
    }

    /// <summary>
    /// The scale changes by deltaTime/scaleRate per frame, in scale units. Only x is compared
    /// against the limits, and z is written as 0 whenever a limit is hit. The method returns true
    /// on the frame the limit is reached.
    /// </summary>
    private bool ApplyRectTransformScalePulse(Transform transform, float minScale, float maxScale, float scaleRate, ScaleTweenDirection direction)
    {
        float scaleChange = Time.deltaTime / scaleRate;
        Vector3 scaleChangeVector = new Vector3(scaleChange, scaleChange);
        bool isFinished = false;
        switch (direction)
        {
            case ScaleTweenDirection.ToMin:
                transform.localScale -= scaleChangeVector;
                if (transform.localScale.x <= minScale)
                {
                    transform.localScale = new Vector3(minScale, minScale);
                    isFinished = true;
                }
                break;
            case ScaleTweenDirection.ToMax:
                transform.localScale += scaleChangeVector;
                if (transform.localScale.x >= maxScale)
                {
                    transform.localScale = new Vector3(maxScale, maxScale);
                    isFinished = true;
                }
                break;
        }

        return isFinished;
    }

    /// <summary>
    /// Same stepping as the transform pulse, but applied to font size in points. The caller passes
    /// min and max already multiplied by the starting size.
    /// </summary>
    private bool ApplyFontScalePulse(TMPro.TextMeshProUGUI textObject, float minScale, float maxScale, float scaleRate, ScaleTweenDirection direction)
    {
        float scaleChange = Time.deltaTime / scaleRate;
        bool isFinished = false;
        switch (direction)
        {
            case ScaleTweenDirection.ToMin:
                textObject.fontSize -= scaleChange;
                if (textObject.fontSize <= minScale)
                {
                    textObject.fontSize = minScale;
                    isFinished = true;
                }
                break;
            case ScaleTweenDirection.ToMax:
                textObject.fontSize += scaleChange;
                if (textObject.fontSize >= maxScale)
                {
                    textObject.fontSize = maxScale;
                    isFinished = true;
                }
                break;
        }

        return isFinished;
    }

    /// <summary>
    /// Every button steps in the same direction. The flip depends on the result returned for the
    /// last button in the list, so if the list is empty the direction never changes.
    /// </summary>
    private void PulsePowerUps()
    {
        bool isFinished = false;
        for (int i = 0; i < m_PowerupInstances.Count; i++)
        {
            isFinished = ApplyRectTransformScalePulse(m_PowerupInstances[i].m_PulseRoot, m_PowerupMinScale, m_PowerupMaxScale, m_PowerupPulseTime, m_CurrentPowerupScaleDirection);
        }

        if (isFinished)
        {
            switch (m_CurrentPowerupScaleDirection)
            {
                case ScaleTweenDirection.ToMin:
                    m_CurrentPowerupScaleDirection = ScaleTweenDirection.ToMax;
                    break;
                case ScaleTweenDirection.ToMax:
                    m_CurrentPowerupScaleDirection = ScaleTweenDirection.ToMin;
                    break;
            }
        }
    }

    private bool m_FadingOutMovesCount;

    /// <summary>
    /// Building happens only on a false-to-true change and clearing only on true-to-false, so
    /// repeated events do not stack alerts. The flag is still updated when no alert prefab is
    /// assigned.
    /// </summary>
    void startAlert( bool bStart)
    {
        if (m_MoveAlert != null)
        {
            if (bStart)
            {
                if (!m_AlertShowing)
                    m_MoveAlert.Build(null);
            }
            else
            {
                if (m_AlertShowing)
                    m_MoveAlert.Clear();
            }
        }
        m_AlertShowing = bStart;
    }

    void OnPuzzleRoundOverEvent(PuzzleRoundOverEvent e)
    {
        startAlert(false);
    }

    /// <summary>
    /// When moves reach 0, the fade and pulse values are restored immediately. The alert shows at 5
    /// or fewer moves, but only if no moves have been bought.
    /// </summary>
    void OnPuzzleMovesEvent(PuzzleMovesEvent e)
    {
        if(m_MovesLeft != e.movesLeft)
        {
            m_MovesLeft = e.movesLeft;
            m_UnityMoves.text = m_MovesLeft.ToString();
        }

        if (m_MovesLeft == 0)
        {
            ResetFinalUiValues();
        }

        startAlert(e.movesLeft <= 5 && e.movesBought == 0);

        if (e.movesJustBought)
        {
            if (m_MovesPurchasedAnimator != null)
            {
                m_MovesPurchasedAnimator.SetTrigger("MovesAdded");
            }
            m_MovesBoughtFX.SetActive(true);
        }
    }

    /// <summary>
    /// m_MovesLeft is raised first so the coroutine can read the final target. A larger award
    /// animates the counter from its old value.
    /// </summary>
    void OnIncrementDisplayEvent(IncrementDisplayEvent e)
    {
        if (e.m_Type == zFriendFlixUser.GiftTypes.ExtraMoves)
        {
            int moveStartingCountNum = m_MovesLeft;
            m_MovesLeft += e.m_AmountToAdd;
            
            // Don't animate if we only awarded one move (Win From A Friend scenario)
            if (e.m_AmountToAdd <= 1)
            {
                m_UnityMoves.text = m_MovesLeft.ToString();
            }
            else
            {
                StartCoroutine(SpinUpDisplayedMoves(moveStartingCountNum));
            }
        }
    }

    /// <summary>
    /// Each frame the shown count is interpolated by elapsed time over the global spin time, and
    /// m_MovesLeft is read again on every step. Example: going from 5 to 10 with a spin time of 1,
    /// the counter shows 7 at 0.4 seconds, and on the last step it snaps exactly to the current
    /// total.
    /// </summary>
    IEnumerator SpinUpDisplayedMoves(int startingMoves)
    {
        float spinStartTime = Time.time;
        int displayedMoves = startingMoves;
        float interpolationT = 0.0f;

        var uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();

        // Start the sound effect
        SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().PlaySFX("ui_point_tally");

        while (interpolationT < 1.0f)
        {
            interpolationT = (Time.time - spinStartTime) / uiGlobal.TotalCounterSpinTime;
            if(interpolationT >= 1.0f)
            {
                displayedMoves = m_MovesLeft;
            }
            else
            {
                displayedMoves = Mathf.RoundToInt(Mathf.Lerp(startingMoves, m_MovesLeft, interpolationT));
            }

            m_UnityMoves.text = displayedMoves.ToString();
            yield return null;
        }

        // Cut off the sound effect (needed for one shot SFX that are configured to not cut off when scene changes)
        SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().StopSFX("ui_point_tally", 0.0f);
    }

    /// <summary>
    /// Restores the values captured in Start. It is called when moves hit 0 and once after the
    /// round ends.
    /// </summary>
    void ResetFinalUiValues()
    {
        Color color = m_UnityMoves.color;
        color.a = m_StartingMoveCountAlpha;
        m_UnityMoves.color = color;
        m_UnityMoves.fontSize = m_MovesStartingFontSize;

        for (int i = 0; i < m_PowerupInstances.Count; i++)
        {
            m_PowerupInstances[i].m_PulseRoot.localScale = new Vector3(m_StartingPowerupScale, m_StartingPowerupScale);
        }
    }

    /// <summary>
    /// In timed puzzles the moves label shows the time left, and the alert starts at 10 or less.
    /// </summary>
    void OnPuzzleTimerEvent(PuzzleTimerEvent e)
    {
        m_UnityMoves.text = e.timeLeft.ToString();
        startAlert(e.timeLeft <= 10);

        if (e.timeJustBought)
        {
            m_MovesBoughtFX.SetActive(true);
        }
    }

    /// <summary>
    /// IntroComplete enables pausing. Any of the four round-over types stops the alert, and from
    /// then on the final-moves check resets the effects instead of running them.
    /// </summary>
    void OnPuzzlePresentationEvent(PuzzlePresentationEvent e)
    {
        switch (e.type)
        {
            case (PuzzlePresentationEvent.types.IntroComplete):
                m_IsRoundStarted = true;
                break;

            case (PuzzlePresentationEvent.types.RoundOverGoalAchieved):
            case (PuzzlePresentationEvent.types.RoundOverGoalFailed):
            case (PuzzlePresentationEvent.types.RoundOverLastCall):
            case (PuzzlePresentationEvent.types.RoundOverRemainingMoves):
                m_IsRoundOver = true;
                startAlert(false);
                break;
        }
    }

    /// <summary>
    /// Static so the debug menu can call it. It acts through get and does nothing while no HUD is
    /// enabled or no label is assigned.
    /// </summary>
    private static void ShowDebugPuzzleNameOptionUpdated(bool bShow)
    {
        if (get != null && get.m_DebugPuzzleNameLabel != null)
        {
            get.m_DebugPuzzleNameLabel.gameObject.SetActive(bShow);
            if (bShow)
            {
                get.m_DebugPuzzleNameLabel.text = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().selectedLevelAndName;
            }
        }
    }

    /// <summary>
    /// The wave count is set to 0 only while the wave panel is active.
    /// </summary>
    void OnWaveObjectiveCompleteUpdateHUDEvent(ObjectiveManager.WaveObjectiveCompleteUpdateHUDEvent e)
    {
        if(m_WaveGoal.isActiveAndEnabled)
        {
            m_WaveGoal.SetupWaveObjective(0);
        }
    }
    
    void OnAnimateObjectiveList(ObjectiveManager.AnimateObjectiveList e)
    {
        {
            m_ObjectiveListAnimator.SetTrigger(e.m_AnimateIn ? k_AnimateOBjectivesIn : k_AnimateObjectivesOut);
        }
    }

    /// <summary>
    /// The pool grows only when the manager reports more active objectives than it holds. The loop
    /// visits indices from 0 up to that difference, so on the first call every active objective is
    /// handled. A score objective shares one score HUD and may also build a meter prefab whose
    /// range is set to 0 up to the first star score. Every other objective gets its own HUD object.
    /// Each visited type is then mapped to its loop index for flyup targeting.
    /// </summary>
    void OnObjectiveUpdateHUDEvent(ObjectiveManager.ObjectiveUpdateHUDEvent e)
    {
        int activeObjectiveCount = ObjectiveManager.get.NumActiveObjectives;
        int newObjectivesCount = activeObjectiveCount - m_ObjectiveHUDObjectPool.Count;
        if (newObjectivesCount > 0)
        {
            GameObject newScoreObjectHUD = null;
            if(m_ScoreObjectivePrefab != null && m_ScoreObjectiveInstance == null)
            {
                newScoreObjectHUD = Prefabber.Build(m_ScoreObjectivePrefab, m_ScoreObjectivePosition);
                m_ScoreObjectiveInstance = newScoreObjectHUD.GetComponent<UIScoreObjectiveHUD>();
            }
            for (int i = 0; i < newObjectivesCount; ++i)
            {
                Objective objective = ObjectiveManager.get.GetActiveObjectiveByIndex(i);
                if(objective.ObjectiveType == Objective.Types.Score)
                {
                    if(m_ScoreObjectivePrefab != null && newScoreObjectHUD != null)
                    {
                        m_ObjectiveHUDObjectPool.Add(newScoreObjectHUD);
                    }

                    if (m_KatieMeter != null)
                    {
                        GameObject katieMeterGameObject = Prefabber.Build(m_KatieMeter, m_KatieMeterPosition);
                        m_KatieMeterInstance = katieMeterGameObject.GetComponent<KatieMeter>();
                        if(m_KatieMeterInstance != null)
                        {
                            m_KatieMeterInstance.SetScore(0, SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.Metadata.StarScores[0]);
                        }
                    }
                }
                else
                {
                    GameObject newObjectiveHUD = Prefabber.Build(m_ObjectiveHUDPrefab, null, false);
                    m_ObjectiveHUDObjectPool.Add(newObjectiveHUD);
                }
                m_ObjectiveToTargetMap[(int)objective.ObjectiveType] = i;
            }
        }

        // For wave levels, the wave panel is shown only while waves remain. On a non-wave level it
        // is hidden.
        if (ObjectiveManager.get.GetObjectiveWaveCount() != 0)
        {
            var currentWave = ObjectiveManager.get.GetRemainingWaveCount();
            if(currentWave != 0)
            {
                UIGlobal.setActiveSafe(m_WaveGoal.gameObject, true);
                m_WaveGoal.SetupWaveObjective(currentWave);
            }
        }
        else
        {
            UIGlobal.setActiveSafe(m_WaveGoal.gameObject, false);
        }

        // Goal slot i mirrors active objective i. Score objectives hide their slot because the
        // score HUD displays them, and slots past the active count are hidden.
        for (int i = 0; i < m_Goals.Length; ++i)
        {
            if (i < activeObjectiveCount)
            {
                Objective objective = ObjectiveManager.get.GetActiveObjectiveByIndex(i);
                if (objective.ObjectiveType != Objective.Types.Score)
                {
                    UIGlobal.setActiveSafe(m_Goals[i].gameObject, true);
                    m_Goals[i].Setup(objective);
                }
                else
                {
                    UIGlobal.setActiveSafe(m_Goals[i].gameObject, false);
                }
            }
            else
            {
                UIGlobal.setActiveSafe(m_Goals[i].gameObject, false);
            }
        }
    }

    /// <summary>
    /// An index beyond the pool is ignored, as is a pooled object with no objective HUD component.
    /// Otherwise that object's tutorial highlight is switched on or off.
    /// </summary>
    public void HighlightObjective(int index, bool onOrOff)
    {
        if(m_ObjectiveHUDObjectPool != null && m_ObjectiveHUDObjectPool.Count > index)
        {
            UIObjectiveHUD Hud = m_ObjectiveHUDObjectPool[index].GetComponent<UIObjectiveHUD>();
            if (Hud != null)
            {
                Hud.EnableTutorial(onOrOff);
            }
        }
    }
}
