/*
 * Drives the companion character on the saga map: it walks along the map, reacts to touch and
 * petting, plays a fetch mini-game that hands out a daily reward, and gives consolation rewards
 * after losing streaks. Animator notifications arrive through OnMecanimStateEvent and drive the
 * movement physics in Update. BeginPendingWalk picks a direction and speed, the run-start event
 * sets an acceleration, loop events count down steps, and the run-stop event sets a deceleration
 * that ends in StopRunning. A single RelationshipState field is shared by the event handlers and
 * Update, and most flows advance when Update polls IsWalkingToTarget. Rewards are built into
 * m_ActiveRewardSet, shown as a pickup by OnRewardCompletedEvent and granted by CollectReward,
 * which then clears the set and the daily flag and returns to Idle.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using leash.core.behaviour;
using leash.core.config;
using leash.core.config.model;
using leash.core.debug;
using leash.core.io;
using leash.core.logging;
using leash.core.network;
using leash.core.shutdown;
using leash.core.subsystems;
using leash.core.time;
using leash.game.chase;
using leash.game.evaluation;
using leash.game.progress;
using leash.game.ui;

/// <summary>
/// Singleton component: Start publishes it through Instance and a shutdown hook clears it again.
/// Which reward features run is decided by RelationshipModeSetting, which is re-read each time
/// Reset runs.
/// </summary>
public class Relationship : BaseBehaviour
{
    /// <summary>
    /// Margin in viewport units past either screen edge. With 0.1, the rubber-band run counts as
    /// off screen once the viewport x drops below -0.1 or rises above 1.1.
    /// </summary>
    public float Epsilon = 0.1f;
    public static Relationship Instance { get; private set; }

    /// <summary>
    /// Feature set chosen in EnableDrawableRelationshipPet; the two modes without the relationship
    /// also hide the drawable.
    /// </summary>
    public enum RelationshipMode
    {
        FullFeature,
        RelationshipAndDailyBonusOnly,
        RelationshipAndRubberbandOnly,
        DailyBonusOnly,
        RelationshipOff
    }
    public RelationshipMode RelationshipModeSetting { get; private set; }
    /// <summary>
    /// Clip lengths in seconds for the left run start, loop and stop animations. They are added to
    /// Time.time and multiplied by the normalized fields below, so they must match the animator
    /// clips.
    /// </summary>
    private const float RunLeftStartDuration = 0.433f;
    private const float RunLeftLoopDuration = 0.267f;
    private const float RunLeftStopDuration = 0.867f;

    /// <summary>
    /// Same clip lengths for running right.
    /// </summary>
    private const float RunRightStartDuration = 0.6f;
    private const float RunRightLoopDuration = 0.3f;
    private const float RunRightStopDuration = 0.9f;

    /// <summary>
    /// Hidden by EnableDrawableRelationshipPet when the mode is DailyBonusOnly or RelationshipOff.
    /// </summary>
    public GameObject m_RelationshipPetDrawable;

    [Header("Movement Parameters")]
    public Animator m_Animator;
    public Collider m_FetchCollider;
    public Collider m_SitCollider;
    /// <summary>
    /// Added to every walk target and subtracted by GetApparentXPosition, so stored x positions are
    /// the apparent position shifted by this amount.
    /// </summary>
    public float m_VisibleOffset;
    /// <summary>
    /// Half of this is used as padding when BeginPendingWalk compares the character with the screen
    /// edges.
    /// </summary>
    public float m_WalkingWidth;
    /// <summary>
    /// Distance per second of the run loop; one loop step covers this value times the loop clip
    /// length.
    /// </summary>
    public float m_RunSpeed = 1;
    /// <summary>
    /// BeginPendingWalk treats the remaining fraction of the start clip (one minus this value) as
    /// the accelerating part.
    /// </summary>
    public float m_NormalizedRunLeftStartTime;
    public float m_NormalizedRunRightStartTime;
    /// <summary>
    /// Fraction of the run stop clip used as the deceleration time, both for the distances in
    /// BeginPendingWalk and for the acceleration set on the run-stop events.
    /// </summary>
    public float m_NormalizedRunLeftStopTime;
    public float m_NormalizedRunRightStopTime;

    [Header("Fetch Information")]
    public GameObject m_FetchBallPrefab;
    public Transform m_FetchButtonTransform;
    public Transform m_FetchBallTransform;
    /// <summary>
    /// Prefab built at m_FetchBallTransform by OnRewardCompletedEvent to show a pending reward that
    /// the player picks up.
    /// </summary>
    public GameObject m_PickupBall;
    public int m_FetchResetTimeDefault = 24;
    /// <summary>
    /// Number of bad throws tolerated; the throw after that ends fetch and still collects the
    /// reward.
    /// </summary>
    public int m_FailsAllowed;

    [Header("Bonus Setup")]
    public RewardItem m_FallbackBonus;

    /// <summary>
    /// Losing-streak ranges for one tier of 50 overall levels; entry i of m_MinMax pairs with
    /// reward i of m_RubberBandRewards.
    /// </summary>
    [Serializable]
    public class RubberBandLossRewardSeparation
    {
        [Serializable]
        public class RubberBandLossRewardSeparationMinMax
        {
            /// <summary>
            /// Inclusive bounds on the losing streak, each shifted by the remote variant offset in
            /// ShouldTriggerRubberBandReward.
            /// </summary>
            public int m_nMinimumLosses;
            public int m_nMaximumLosses;
        }

        public RubberBandLossRewardSeparationMinMax[] m_MinMax;        
    }

    /// <summary>
    /// One element per 50-level tier; tiers beyond the last element reuse the last one.
    /// </summary>
    public RubberBandLossRewardSeparation[] m_RubberBandSeparations;

    /// <summary>
    /// Built from the app config by CreateRubberBandRewards and rebuilt when the catalog downloads;
    /// indexed by the reward index from ShouldTriggerRubberBandReward.
    /// </summary>
    private List<RewardItem> m_RubberBandRewards;

    /// <summary>
    /// Dated tables searched by GetFetchRewards. This stays null if the config had none, and
    /// ShouldTriggerDailyReward then returns false.
    /// </summary>
    private List<FetchRewardTable> m_FetchRewardTables;


    [Header("Scratch Reward Setup")]
    public string[] m_ScratchRewardNames;
    /// <summary>
    /// Daily fetch is offered only once the furthest unlocked map node index reaches this value.
    /// </summary>
    public int m_LevelsBeforeFetchEnables;
    public float[] m_ScratchEscalationTimes;

    [Header("Emotions")]
    public int m_LosingStreakToSadness = 1;
    public int m_WinningStreakToHappiness = 1;

    public float m_PetDuration = 1f;
    public float m_FetchDuration = 10f;

    /// <summary>
    /// Holds the event subscriptions made in OnEnable so that OnDisable can drop them all.
    /// </summary>
    private ZEventBank m_EventBank;
    /// <summary>
    /// Ball the player throws during fetch; while it exists, petting and touch reactions are
    /// blocked.
    /// </summary>
    private RewardBall m_FetchBallInstance;
    /// <summary>
    /// Pickup shown after fetch or after a rubber-band return. While it exists, the next
    /// OnRewardCompletedEvent collects the reward instead of building another pickup.
    /// </summary>
    private GameObject m_TreasureInstance;
    /// <summary>
    /// Time.time at which a touch pet ends; -1 means no timer is running. The fetch timeout below
    /// uses the same sentinel.
    /// </summary>
    private float m_PettingStopTime = -1;
    private float m_FetchStopTime = -1;

    /// <summary>
    /// x target of the walk in progress, including m_VisibleOffset.
    /// </summary>
    private float m_CurrentTarget;
    /// <summary>
    /// Target stored by WalkToXPosition; Update copies it into m_CurrentTarget only once the
    /// character is stationary.
    /// </summary>
    private float m_PendingTarget;

    private bool m_WalkIsPending;

    // Animator StateHashes
    private int idleHash = Animator.StringToHash("idle");
    private int runLeftHash = Animator.StringToHash("runLeft");
    private int runRightHash = Animator.StringToHash("runRight");
    private int fetchModeHash = Animator.StringToHash("fetch");
    private int pettingHash = Animator.StringToHash("pet");
    private int scratchingHash = Animator.StringToHash("scratch");
    private int scratchLevelHash = Animator.StringToHash("scratchLevel");
    private int interruptHash = Animator.StringToHash("interrupt");
    private int pointOutHash = Animator.StringToHash("pointOut");
    private int jumpAroundHash = Animator.StringToHash("jumpAround");

    /// <summary>
    /// Tell CollectReward and OnRewardCompletedEvent which reward flow owns m_ActiveRewardSet; in
    /// CollectReward the daily flag wins when both are set.
    /// </summary>
    private bool m_bIsDailyRewardActive;
    /// <summary>
    /// Set by StartRubberBand. It also makes the next closed dialog trigger the jump-around
    /// animation, which clears it.
    /// </summary>
    private bool m_bIsRubberBandRewardActive;

    /// <summary>
    /// Top-level behaviour state, written by the event handlers and advanced by Update.
    /// </summary>
    private enum RelationshipState 
    {
        Idle,
        FetchWaitingForUser,
        FetchInProgress,
        RubberBandRunningOffScreen,
        RubberBandReturning,
        RubberBandWaitForPickup,
        CenteringForFetch,
        GoingToPointOut,
        PointingOut,
        ReturningFromPointOut,
        Petting,
        PreparingForFetch,
        RunningLeft,
        RunningRight,
        
    }
    private RelationshipState m_CurrentState;

    /// <summary>
    /// Movement phase that Update uses to clamp velocity; only Stationary lets a pending walk
    /// start.
    /// </summary>
    private enum RunningState
    {
        Stationary,

        AcceleratingLeft,
        RunningLeft,
        DeceleratingLeft,

        AcceleratingRight,
        RunningRight,
        DeceleratingRight,
    }

    /// <summary>
    /// Signed speed in world units per second, where negative values move left. Each frame, Update
    /// integrates acceleration into velocity and velocity into x.
    /// </summary>
    private float m_TargetVelocity;
    private float m_CurrentVelocity;
    private float m_CurrentAcceleration;
    /// <summary>
    /// Time.time at which the current run start clip ends. It is set on the animation-start event
    /// and used to spread acceleration over the time that remains.
    /// </summary>
    private float m_CurrentRunAnimationEndTime;
    private RunningState m_CurrentRunningState;

    /// <summary>
    /// Distance covered by one run loop cycle: with m_RunSpeed 1, a left step is 0.267 and a right
    /// step is 0.3.
    /// </summary>
    public float LeftWalkStep { get { return m_RunSpeed * RunLeftLoopDuration; } }
    public float RightWalkStep { get { return m_RunSpeed * RunRightLoopDuration; } }

    private int m_FailedThrowCount = 0;
    private bool m_ScratchAnimationStarted = false;
    /// <summary>
    /// Number of scratch pets since the last StopScratching; it is reported to analytics and then
    /// reset to zero.
    /// </summary>
    private int m_ConsecutivePets;

    private RewardSet m_ActiveRewardSet;

    public bool IsIdle { get { return m_CurrentState == RelationshipState.Idle; } }
    /// <summary>
    /// Also true while a walk is queued but not yet started, so polling code does not see a stop
    /// before the walk begins.
    /// </summary>
    public bool IsWalkingToTarget { get { return m_CurrentRunningState != RunningState.Stationary || m_WalkIsPending; } }

    public bool IsPlayingFetch
    {
        get
        {
            return m_CurrentState == RelationshipState.PreparingForFetch ||
                   m_CurrentState == RelationshipState.CenteringForFetch ||
                   m_CurrentState == RelationshipState.FetchInProgress ||
                   m_CurrentState == RelationshipState.FetchWaitingForUser;
        }
    }

    public bool IsRubberBandModeActive
    {
        get
        {
            return m_CurrentState == RelationshipState.RubberBandReturning ||
                   m_CurrentState == RelationshipState.RubberBandRunningOffScreen ||
                   m_CurrentState == RelationshipState.RubberBandWaitForPickup;
        }
    }

    /// <summary>
    /// Set when the first fetch still needs its tutorial; StartFetchFTUE and CollectReward clear
    /// it.
    /// </summary>
    public bool FetchFtuePending { get; set; }

    private bool m_HasSeenWelcome;
    /// <summary>
    /// Ensure that OnRelationshipModeChanged starts the daily fetch and the rubber-band reward at
    /// most once for this component.
    /// </summary>
    private bool m_FetchTriggered;
    private bool m_RubberBandTriggered;

    /// <summary>
    /// Run loop cycles left before the stop animation; decremented on each loop event.
    /// </summary>
    private int m_RunStepsRemaining;

    /// <summary>
    /// The sit collider's transform marks the character's visible center, used to check whether it
    /// is in view before fetch.
    /// </summary>
    public Transform VisibleCenter { get { return m_SitCollider.transform; } }

    private Relationship() : base(LogGroups.Game, "Relationship") { }

    /// <summary>
    /// Places the character where the camera sits along the line of relationship locations, shifted
    /// by m_VisibleOffset, stops any run and re-reads the feature mode. Start calls it after
    /// building the reward tables, because EnableDrawableRelationshipPet may start fetch or a
    /// rubber-band reward at once.
    /// </summary>
    public void Reset()
    {
        Vector3 maxPosition = CalculateMaxIdealPosition();
        transform.position = new Vector3(maxPosition.x + m_VisibleOffset, maxPosition.y, maxPosition.z);

        // A live fetch ball goes back to the fetch button.
        if (m_FetchBallInstance != null)
        {
            m_FetchBallInstance.transform.position = m_FetchButtonTransform.position;
        }

        m_RunStepsRemaining = 0;
        m_CurrentRunningState = RunningState.Stationary;

        // Only an idle character drops its target to the current x; other states keep their
        // target.
        if( m_CurrentState == RelationshipState.Idle )
        {
            m_CurrentTarget = transform.position.x;
            StartToDecelerate();
        }

        m_ConsecutivePets = 0;

        EnableDrawableRelationshipPet();
    }

    /// <summary>
    /// A point-out takes priority; otherwise a pending rubber-band reward celebrates once when a
    /// dialog closes.
    /// </summary>
    private void OnUIDialogClosed(UIDialogClosedEvent e)
    {
        if (ShouldStartPointOut())
        {
            StartPointOutSequence();
        }
        else if (m_bIsRubberBandRewardActive)
        {
            m_Animator.SetTrigger(jumpAroundHash);
            m_bIsRubberBandRewardActive = false;
        }
    }

    private void OnCharacterPetEventStart( CharacterPetEventStart e )
    {
        // Pet events for characters other than "max", or those arriving while a fetch ball exists,
        // are ignored.
        if(m_FetchBallInstance == null && e.Character == "max")
        {
            m_CurrentState = RelationshipState.Petting;
        }
    }

    private void OnCharacterPetEvent(CharacterPetEvent e)
    {
        // Scratching only starts from the idle animation, so repeated pet events during a scratch
        // do not re-enter; scratch level 2 is set each time.
        if (m_FetchBallInstance == null && e.Character == "max" && m_Animator.GetBool(idleHash))
        {
            m_CurrentState = RelationshipState.Petting;
            m_Animator.SetBool(idleHash, false);
            m_Animator.SetInteger(scratchLevelHash, 2);
            m_Animator.SetBool(scratchingHash, true);
			
			//maintain a running count of how many times Max has been pet
            m_ConsecutivePets ++;                 
        }
    }


    private void OnCharacterPetEventFail(CharacterPetEventFail e)
    {
        // A failed pet stops scratching but leaves the state as Petting, whereas the stop event
        // below also returns to Idle.
        if ( m_CurrentState == RelationshipState.Petting)
        {
            StopScratching();
        }
    }

    private void OnCharacterPetEventStop(CharacterPetEventStop e)
    {
        if (m_CurrentState == RelationshipState.Petting)
        {
            m_CurrentState = RelationshipState.Idle;
            StopScratching();
        }
    }

    private void OnCharacterTouchEvent(CharacterTouchEvent e)
    {        
        // A tap plays the pet animation for m_PetDuration seconds; Update ends it when
        // m_PettingStopTime passes.
        if (m_FetchBallInstance == null && e.Character == "max")
        {
            m_CurrentState = RelationshipState.Petting;
            m_Animator.SetBool(pettingHash, true);
            m_Animator.SetBool(idleHash, false);
            m_PettingStopTime = Time.time + m_PetDuration;
        }
    }

    private void OnDisableInputEvent(DisableInputEvent e)
    {
        SagaMap.Get.FadeForFetch();
    }

    /// <summary>
    /// Runs fetch for the daily reward and builds the reward set first, so it is ready when the
    /// ball is fetched.
    /// </summary>
    private void OnBeginFetchModeEvent(BeginFetchModeEvent e)
    {
        Log.Assert(!(RelationshipModeSetting == RelationshipMode.DailyBonusOnly), "OnBeginFetchModeEvent", "Shouldn't be beginning fetch mode when the relationship isn't available");

        m_bIsDailyRewardActive = true;
        m_ActiveRewardSet = GetFetchDailyReward();

        OnStartFetch();
    }

    /// <summary>
    /// Resets the bad-throw count. If the character is visible, the fetch animation starts here.
    /// Otherwise it walks to the camera x in CenteringForFetch, and Update starts the animation
    /// once it stops.
    /// </summary>
    private void OnStartFetch()
    {
        m_FailedThrowCount = 0;
        m_CurrentState = RelationshipState.PreparingForFetch;

        if (SagaMap.Get.IsMaxInBounds(VisibleCenter))
        {
            m_Animator.SetBool(idleHash, false);
            m_Animator.SetBool(fetchModeHash, true);
        }
        else
        {
            m_CurrentState = RelationshipState.CenteringForFetch;
            WalkToXPosition(SagaMap.Get.Camera.transform.position.x);
        }
    }

    /// <summary>
    /// Reached from the fetch-finished animation event, from Update after a rubber-band return, and
    /// from the event system; the argument is never read, so callers pass null. The first call with
    /// an active reward builds the pickup. A call while the pickup exists, or with no active
    /// reward, collects.
    /// </summary>
    private void OnRewardCompletedEvent(RewardCompletedEvent e)
    {
        m_Animator.SetBool(idleHash, true);
        m_Animator.SetBool(fetchModeHash, false);

        if (m_TreasureInstance == null && (m_bIsDailyRewardActive || m_bIsRubberBandRewardActive))
        {
            var rewardSet = GetActiveRewardSet();

            m_TreasureInstance = Prefabber.Build(m_PickupBall, m_FetchBallTransform);
            var component = m_TreasureInstance.GetComponent<PickupBall>();

            // The pickup's texture shows the first reward's gift type; an empty set keeps the
            // prefab's texture.
            if (rewardSet.m_RewardItems.Count > 0)
            {
                component.SetTextureFromGiftType(rewardSet.m_RewardItems[0].m_GiftType);
            }

            // Shows the collect tutorial once per flow, based on the flags that CollectDailyPrize
            // and CollectRubberBandReward save.
            if (m_bIsDailyRewardActive && !zCurrentUser.instance.getBool("HasSeenFetchFTUE", false))
            {
                UIManager.Get.ShowFetchFTUEPopup("#FTUE_CollectPrize_Header", "#FTUE_CollectPrize");
            }
            else if (m_bIsRubberBandRewardActive && !zCurrentUser.instance.getBool("HasSeenRubberBandFTUE"))
            {
                UIManager.Get.ShowFetchFTUEPopup("#FTUE_ConsolationTitle", "#FTUE_ConsolationPrize");
            }
        }
        else
        {
            CollectReward();
        }
    }

    /// <summary>
    /// Throwing moves fetch from waiting to in progress, which keeps the timeout in Update from
    /// firing.
    /// </summary>
    private void OnBallThrown(FetchBallThrownEvent e)
    {
        Log.Assert(m_CurrentState == RelationshipState.FetchWaitingForUser, "OnBallThrown", "Ball was thrown, but we weren't waiting for the user");
        m_CurrentState = RelationshipState.FetchInProgress;
    }

    private RewardSet GetActiveRewardSet()
    {
        return m_ActiveRewardSet;
    }

    /// <summary>
    /// Undoes the fetch fade and tutorial lock, re-enables input and grants the active set through
    /// the matching flow. It then clears the set and the daily flag and returns to Idle; a null set
    /// only logs a warning.
    /// </summary>
    private void CollectReward()
    {
        // At the first fade level only node clicks were disabled, so re-enabling them is enough;
        // deeper fades are undone fully.
        if(SagaMap.Get.CurrentFadeState == SagaMap.FadeState.Fade1)
        {
            SagaMap.Get.SetNodesClickable(true);
        }
        else
        {
            SagaMap.Get.Unfade();
        }

        FetchFtuePending = false;
        UIManager.Get.HideFetchFTUEPopup();
        IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
        ui.forceInFTUE(false);

        ZEventSystem.Raise(new EnableInputEvent());

        var rewardSet = GetActiveRewardSet();
        if (rewardSet == null)
        {
            Log.Warning("CollectReward", "No active reward set.");
        }
        else if (m_bIsDailyRewardActive)
        {
            CollectDailyPrize(rewardSet);
        }
        else if (m_bIsRubberBandRewardActive)
        {
            CollectRubberBandReward(rewardSet);
        }

        m_bIsDailyRewardActive = false;
        m_ActiveRewardSet = null;
        m_CurrentState = RelationshipState.Idle;
    }

    /// <summary>
    /// Timeout path: drops the ball and the reward without granting it, and raises
    /// FetchExpiredEvent.
    /// </summary>
    private void FetchExpired()
    {
        m_Animator.SetBool(fetchModeHash, false);
        m_Animator.SetBool(idleHash, true);

        DestroyFetchBall();

        m_CurrentState = RelationshipState.Idle;

        SagaMap.Get.Unfade();

        ZEventSystem.Raise(new FetchExpiredEvent());

        m_bIsDailyRewardActive = false;
        m_ActiveRewardSet = null;
    }

    /// <summary>
    /// Ending a scratch that reached its started event grants the scratch reward once per player
    /// and logs how many pets were counted; a scratch that never started grants nothing.
    /// </summary>
    private void StopScratching()
    {
        m_Animator.SetBool(scratchingHash, false);
        m_Animator.SetBool(idleHash, true);

        if (m_ScratchAnimationStarted)
        {
            var playerStateDTO = zCurrentUser.instance.GetPlayerStateDTO();
            if (!playerStateDTO.HasReceivedScratchReward)
            {
                playerStateDTO.HasReceivedScratchReward = true;
                zFriendFlixUser.GiveRewards(m_ScratchRewardNames, "Scratch Max Reward", false);

            }
            
			AnalyticsService.LogCustomEvent_FeatureInteraction(string.Format("Pet Max Stage {0}", m_ConsecutivePets.ToString()));
        }

        m_ScratchAnimationStarted = false;
		
		//reset the pet count to 0 if we ended the scratch
        m_ConsecutivePets = 0;
    }

    /// <summary>
    /// Example with m_FailsAllowed 2: the first and second bad throws put the ball back at
    /// m_FetchBallTransform, and the third ends fetch and collects the reward.
    /// </summary>
    private void OnRecreateBallAfterBadThrow()
    {
        m_FailedThrowCount++;

        if (m_FailedThrowCount > m_FailsAllowed)
        {
            OnFetchedEvent();
        }
        else
        {
            m_FetchBallInstance.gameObject.SetActive(true);
            m_FetchBallInstance.Reset();
            m_FetchBallInstance.gameObject.transform.position = m_FetchBallTransform.position;
        }
    }

    /// <summary>
    /// Called from the show-ball animation event. In PreparingForFetch it reveals the ball for the
    /// first throw. Otherwise the event means a bad throw, which may end fetch and leave the state
    /// Idle, and then the wait state must not be set.
    /// </summary>
    private void OnShowBall()
    {
        if (m_CurrentState == RelationshipState.PreparingForFetch)
        {
            m_FetchBallInstance.gameObject.transform.position = m_FetchBallTransform.position;
            m_FetchBallInstance.gameObject.SetActive(true);
            m_FetchBallInstance.PrepareForThrow();
        }
        else
        {
            OnRecreateBallAfterBadThrow();
            if (m_CurrentState == RelationshipState.Idle)
            {
                return;
            }
        }

        m_CurrentState = RelationshipState.FetchWaitingForUser;

        // The timeout only runs once the fetch tutorial has been seen, so a first-time player is
        // never timed out.
        if (zCurrentUser.instance.getBool("HasSeenFetchFTUE", false))
        {
            m_FetchStopTime = Time.time + m_FetchDuration;
        }
    }

    /// <summary>
    /// Ends fetch as a success: the ball is removed and the reward is granted straight away.
    /// </summary>
    private void OnFetchedEvent()
    {
        m_Animator.SetBool(fetchModeHash, false);
        m_Animator.SetBool(idleHash, true);

        DestroyFetchBall();
        CollectReward();
    }

    private void OnHideBall()
    {
        if (m_FetchBallInstance != null)
        {
            m_FetchBallInstance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Forwarded from the animator so the ball can finish its appear animation; ignored when no
    /// ball exists.
    /// </summary>
    public void OnBallAnimateInFinished()
    {
        if (m_FetchBallInstance != null)
        {
            m_FetchBallInstance.OnAnimateInFinished();
        }
    }

    /// <summary>
    /// Reward tables are built before Reset because Reset may start a reward flow. The debug menu
    /// action calls EnableFetch with an int that it never reads.
    /// </summary>
    void Start () 
	{
        Instance = this;
        m_CurrentState = RelationshipState.Idle;
        DebugMenu.AddAction<int>("Start Fetch", EnableFetch);
        CreateRubberBandRewards();
        CreateFetchRewardTables();

        Reset();

        SubsystemContainerSingleton<GameSystems>.Get<IShutdownHook>().AddHook(delegate()
        {
            Instance = null;
        });

        m_Animator.enabled = true;
    }

    /// <summary>
    /// Subscriptions live only while the component is enabled; a disabled component ignores all
    /// events.
    /// </summary>
    void OnEnable()
    {
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<UIDialogClosedEvent>( OnUIDialogClosed ),
            ZEventBank.Listener<CharacterTouchEvent>(OnCharacterTouchEvent),
            ZEventBank.Listener<CharacterPetEvent>(OnCharacterPetEvent),
            ZEventBank.Listener<CharacterPetEventFail>(OnCharacterPetEventFail),
            ZEventBank.Listener<CharacterPetEventStart>(OnCharacterPetEventStart),
            ZEventBank.Listener<CharacterPetEventStop>(OnCharacterPetEventStop),
            ZEventBank.Listener<DisableInputEvent>(OnDisableInputEvent),
            ZEventBank.Listener<BeginFetchModeEvent>(OnBeginFetchModeEvent),
            ZEventBank.Listener<RewardCompletedEvent>(OnRewardCompletedEvent),
            ZEventBank.Listener<MecanimTracker.MecanimStateEvent>(OnMecanimStateEvent),
            ZEventBank.Listener<CatalogDownloadedEvent>(OnCatalogDownloaded),
            ZEventBank.Listener<FetchBallThrownEvent>(OnBallThrown)
        );
    }
    void OnDisable()
    {
        m_EventBank.RemoveAll();
    }

    /// <summary>
    /// The ball is parented to this object's parent rather than to this object, so it is destroyed
    /// explicitly.
    /// </summary>
    void OnDestroy()
    {
        DestroyFetchBall();
    }

    /// <summary>
    /// Clears the reference so later null checks see no ball.
    /// </summary>
    private void DestroyFetchBall()
    {
        if(m_FetchBallInstance != null)
        {
            ZDestroy.Destroy(m_FetchBallInstance.gameObject);
            m_FetchBallInstance = null;
        }
    }
	
	/// <summary>
	/// Waits until the map section has loaded. Each frame it advances the states that wait on a
	/// finished walk, checks the pet and fetch timers, and then integrates movement.
	/// </summary>
	void Update ()
    {
        if (SagaMap.Get == null || !SagaMap.Get.HasLoadedSection())
        {
            return;
        }
        
        switch(m_CurrentState)
        {
            // Keeps the camera following while walking to center. When the walk ends, fetch starts
            // in PreparingForFetch, the same state OnStartFetch uses when the character is already
            // visible.
            case RelationshipState.CenteringForFetch:
                if(!IsWalkingToTarget)
                {
                    m_Animator.SetBool(fetchModeHash, true);
                    m_CurrentState = RelationshipState.PreparingForFetch;
                }
                SagaMap.Get.SlideCameraToPosition(transform.position);

                break;
            // Runs away from the screen center: left of center it runs right, otherwise left. Past
            // the margin, it interrupts the run and walks back to half a right walk step beside
            // the camera x, on the side it left by.
            case RelationshipState.RubberBandRunningOffScreen:

                Vector3 vpos = SagaMap.Get.Camera.WorldToViewportPoint(transform.position);

                float viewportPosition = vpos.x;

                if (viewportPosition < 0.5)
                {
                    m_Animator.SetBool(idleHash, false);
                    m_Animator.SetBool(runRightHash, true);
                }
                else
                {
                    m_Animator.SetBool(idleHash, false);
                    m_Animator.SetBool(runLeftHash, true);
                }

                if (viewportPosition < -Epsilon  || viewportPosition > 1 + Epsilon)
                {
                    m_CurrentState = RelationshipState.RubberBandReturning;
                    m_Animator.SetTrigger(interruptHash);

                    // With m_RunSpeed 1 this is 0.15, so leaving on the left gives a target 0.15
                    // left of the camera.
                    float walkStep = RightWalkStep / 2;
                    walkStep = viewportPosition < -Epsilon ? -walkStep : walkStep;
                    WalkToXPosition(SagaMap.Get.Camera.transform.position.x + walkStep);
                }

                break;
            // Once back, shows the pickup and waits for the player to collect it.
            case RelationshipState.RubberBandReturning:

                if (!IsWalkingToTarget)
                {
                    OnRewardCompletedEvent(null);
                    m_CurrentState = RelationshipState.RubberBandWaitForPickup;
                }

                break;
            // Point-out sequence: walk to the next level and play pointOut. The animation-finish
            // event then walks back, and the case below restores the camera and input.
            case RelationshipState.GoingToPointOut:

                if (!IsWalkingToTarget)
                {
                    m_Animator.SetTrigger(pointOutHash);
                    m_CurrentState = RelationshipState.PointingOut;
                }

                break;
            case RelationshipState.ReturningFromPointOut:

                if (!IsWalkingToTarget)
                {
                    SagaMap.Get.UnlockCamera();
                    IChaseManager chaseManager = SubsystemContainerSingleton<GameSystems>.Get<IChaseManager>();
                    if (chaseManager != null)
                    {
                        chaseManager.NeedMaxPointOut = false;
                    }
                    ZEventSystem.Raise(new EnableInputEvent());
                    m_CurrentState = RelationshipState.Idle;
                }

                break;
            case RelationshipState.Idle:
                break;
            case RelationshipState.FetchWaitingForUser:
                break;
            case RelationshipState.FetchInProgress:
                break;
        }

        // Setting -1 disarms the pet timer so it fires only once.
        if(m_PettingStopTime > 0 && m_PettingStopTime < Time.time)
        {
            m_PettingStopTime = -1;
            m_CurrentState = RelationshipState.Idle;
            m_Animator.SetBool(pettingHash, false);
            m_Animator.SetBool(idleHash, true);
        }

        // The timeout only applies while waiting for a throw; a ball in flight is never expired.
        if (m_FetchStopTime > 0 && m_CurrentState == RelationshipState.FetchWaitingForUser && m_FetchStopTime < Time.time)
        {
            m_FetchStopTime = -1;
            FetchExpired();
        }

        // Acceleration is zero except between a run start or stop event and the clamps below.
        m_CurrentVelocity += m_CurrentAcceleration * Time.deltaTime;

        switch (m_CurrentRunningState)
        {
            // Left velocities are negative, so passing the target means dropping below it; the
            // speed is then held.
            case RunningState.AcceleratingLeft:
                if (m_CurrentVelocity < m_TargetVelocity )
                {
                    m_CurrentVelocity = m_TargetVelocity;
                    m_CurrentAcceleration = 0;
                    m_CurrentRunningState = RunningState.RunningLeft;
                }
                break;
            case RunningState.AcceleratingRight:
                if (m_CurrentVelocity > m_TargetVelocity )
                {
                    m_CurrentVelocity = m_TargetVelocity;
                    m_CurrentAcceleration = 0;
                    m_CurrentRunningState = RunningState.RunningRight;
                }
                break;
            // Deceleration from a leftward, negative speed ends when it reaches zero or above; the
            // rightward case is mirrored.
            case RunningState.DeceleratingLeft:
                if( m_CurrentVelocity >= 0 )
                {
                    StopRunning();
                }
                break;
            case RunningState.DeceleratingRight:
                if (m_CurrentVelocity <= 0)
                {
                    StopRunning();
                }
                break;
            // A new walk starts only from rest, so a target set mid-run waits until the current
            // run stops.
            case RunningState.Stationary:
                if(m_WalkIsPending)
                {
                    BeginPendingWalk();
                }
                break;
            default:
                break;
        }

        // Velocity in units per second times the frame time gives this frame's x step.
        Vector3 pos = transform.position;
        pos.x += m_CurrentVelocity * Time.deltaTime;
        transform.position = pos;
    }

    /// <summary>
    /// Runs only in modes with the relationship. A point-out wins; after the first welcome the
    /// character points out, and the first welcome jumps around only for players past the level one
    /// tutorial.
    /// </summary>
    public void StartWelcomeAnimation()
    {
        if (RelationshipModeSetting != RelationshipMode.DailyBonusOnly && RelationshipModeSetting != RelationshipMode.RelationshipOff)
        {
            if (ShouldStartPointOut())
            {
                StartPointOutSequence();
            }
            else if (m_HasSeenWelcome)
            {
                m_Animator.SetTrigger(pointOutHash);
            }
            else if (zCurrentUser.instance.getBool("HasSeenLevel1FTUE"))
            {
                m_Animator.SetTrigger(jumpAroundHash);
            }

            m_HasSeenWelcome = true;
        }
    }

    /// <summary>
    /// Locks the UI in tutorial mode and disables input until CollectReward undoes both.
    /// </summary>
    public void StartFetchFTUE()
    {
        IUIGlobal ui = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
        ui.forceInFTUE(true);
        UIManager.Get.ShowFetchFTUEPopup("#Fetch_Header", "#FTUE_StartFetch");
        ZEventSystem.Raise(new DisableInputEvent());
        FetchFtuePending = false;
    }

    /// <summary>
    /// Clamps the requested apparent x into [minX, maxX] and then adds m_VisibleOffset; the walk
    /// itself starts in Update once the character is stationary. Example: x 12, maxX 10 and offset
    /// 0.5 give a stored target of 10.5.
    /// </summary>
    public void WalkToXPosition(float xPosition, float minX = float.NegativeInfinity, float maxX = float.PositiveInfinity)
    {
        CancelAnyPendingWalk();
        m_PendingTarget = Mathf.Clamp(xPosition, minX, maxX) + m_VisibleOffset;
        m_WalkIsPending = true;
    }

    /// <summary>
    /// Plans a run from the current x to m_CurrentTarget. It chooses the side, computes the
    /// distance covered by the start and stop clips, and turns the rest into whole loop steps. A
    /// zero difference sets no run state and leaves the velocity alone.
    /// </summary>
    private void BeginPendingWalk()
    {
        m_CurrentTarget = m_PendingTarget;
        m_WalkIsPending = false;

        float targetDifference = m_CurrentTarget - transform.position.x;

        float accelerationDurationRatio, accelerationDistance;
        float decelerationDurationRatio, decelerationDistance;
        accelerationDistance = decelerationDistance = 0;

        float walkStep = 0;

        if (targetDifference < 0)
        {
            m_CurrentRunningState = RunningState.AcceleratingLeft;
            // The accelerating and decelerating parts each cover half of m_RunSpeed times their
            // duration, because 0.5 * (speed / d) * d squared equals 0.5 * speed * d.
            accelerationDurationRatio = RunLeftStartDuration * (1f - m_NormalizedRunLeftStartTime);
            m_TargetVelocity = m_RunSpeed / accelerationDurationRatio;
            accelerationDistance = .5f * m_TargetVelocity * Mathf.Pow(RunLeftStartDuration * (1f - m_NormalizedRunLeftStartTime), 2);

            decelerationDurationRatio = RunLeftStopDuration * m_NormalizedRunLeftStopTime;
            m_TargetVelocity = m_RunSpeed / decelerationDurationRatio;
            decelerationDistance = .5f * m_TargetVelocity * Mathf.Pow(RunLeftStopDuration * m_NormalizedRunLeftStopTime, 2);

            walkStep = LeftWalkStep;

            m_Animator.SetBool(idleHash, false);
            m_Animator.SetBool(runRightHash, false);
            m_Animator.SetBool(runLeftHash, true);
        }
        else if (targetDifference > 0)
        {
            m_CurrentRunningState = RunningState.AcceleratingRight;
            accelerationDurationRatio = RunRightStartDuration * (1f - m_NormalizedRunRightStartTime);
            m_TargetVelocity = m_RunSpeed / accelerationDurationRatio;
            accelerationDistance = .5f * m_TargetVelocity * Mathf.Pow(RunRightStartDuration * (1f - m_NormalizedRunRightStartTime), 2);

            decelerationDurationRatio = RunRightStopDuration * m_NormalizedRunRightStopTime;
            m_TargetVelocity = m_RunSpeed / decelerationDurationRatio;
            decelerationDistance = .5f * m_TargetVelocity * Mathf.Pow(RunRightStopDuration * m_NormalizedRunRightStopTime, 2);

            walkStep = RightWalkStep;

            m_Animator.SetBool(idleHash, false);
            m_Animator.SetBool(runLeftHash, false);
            m_Animator.SetBool(runRightHash, true);
        }

        // Example leftward, difference -3, m_RunSpeed 1, both normalized times 0.5: the start part
        // (0.2165 s) covers 0.108 and the stop part (0.4335 s) covers 0.217. That leaves 2.675
        // over a 0.267 step, about 10.02, rounded to 10 loop steps; negative results become 0.
        float stepDistance = (Mathf.Abs(targetDifference) - accelerationDistance - decelerationDistance) / walkStep;
        m_RunStepsRemaining = (int)Mathf.Max(0f, Mathf.RoundToInt(stepDistance));

        // Screen edges are taken at mid-height, at the character's depth from the camera.
        Camera myCam = SagaMap.Get.Camera;
        float distanceToCamera = myCam.transform.position.z - transform.position.z;

        Vector3 rightMostPoint = myCam.ViewportToWorldPoint(new Vector3(1f, 0.5f, distanceToCamera));
        Vector3 leftMostPoint = myCam.ViewportToWorldPoint(new Vector3(0f, 0.5f, distanceToCamera));
        float widthOnScreen = m_WalkingWidth * 0.5f; // Just add some padding so won't slip to just off camera

        // Depending on where the character sits against the screen edges, it is either moved to a
        // start point one full run (start, stop and one loop step) from the target and given
        // m_RunSpeed with one loop step, or it keeps its place with a speed scaled so the planned
        // distance matches the difference.
        if ( transform.position.x + widthOnScreen < rightMostPoint.x )
        {
            float newTarget = m_CurrentTarget - accelerationDistance - decelerationDistance - walkStep;
            transform.position = new Vector3(newTarget, transform.position.y, transform.position.z);
            m_TargetVelocity = m_RunSpeed;
            m_RunStepsRemaining = 1;
        }
        else if (transform.position.x - widthOnScreen > leftMostPoint.x )
        {
            float newTarget = m_CurrentTarget + accelerationDistance + decelerationDistance + walkStep;
            transform.position = new Vector3(newTarget, transform.position.y, transform.position.z);
            m_TargetVelocity = -m_RunSpeed;
            m_RunStepsRemaining = 1;
        }
        else
        {
            float totalDistance = accelerationDistance + decelerationDistance + walkStep * m_RunStepsRemaining;
            float totalRatio = totalDistance / targetDifference;
            m_TargetVelocity = m_RunSpeed / totalRatio;
        }

        // Acceleration stays zero until the run start event sets it in InitializeRunVelocity.
        m_CurrentAcceleration = 0;
    }

    /// <summary>
    /// Stops the current plan by making the present x the target and dropping the remaining loop
    /// steps; a queued walk stays queued.
    /// </summary>
    public void CancelAnyPendingWalk()
    {
        m_CurrentTarget = transform.position.x;
        m_RunStepsRemaining = 0;
    }

    /// <summary>
    /// Inverse of the offset added in WalkToXPosition.
    /// </summary>
    public float GetApparentXPosition()
    {
        return (transform.position.x - m_VisibleOffset);
    }

    /// <summary>
    /// Only switches the animator toward idle; the actual slow-down begins when the stop clip sends
    /// its run-stop event.
    /// </summary>
    private void StartToDecelerate()
    {
        m_Animator.SetBool(runLeftHash, false);
        m_Animator.SetBool(runRightHash, false);
        m_Animator.SetBool(idleHash, true);
    }

    /// <summary>
    /// Tells the map the walk is over once the velocity is zeroed.
    /// </summary>
    private void StopRunning()
    {
        m_CurrentVelocity = 0;
        m_CurrentAcceleration = 0;
        m_CurrentRunningState = RunningState.Stationary;
        SagaMap.Get.OnMaxReachedDestination();
    }

    /// <summary>
    /// Returns false in modes without the daily bonus, before the unlock level, in simulation, or
    /// with no tables. Otherwise it returns true if the reward was never collected or once the next
    /// fetch time has come.
    /// </summary>
    public bool ShouldTriggerDailyReward()
    {
        if (RelationshipModeSetting == RelationshipMode.RelationshipAndRubberbandOnly
            || RelationshipModeSetting == RelationshipMode.RelationshipOff
            || m_FetchRewardTables == null)
        {
            return false;
        }

        var furthestLevel = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>().GetFurthestUnlockedLevel();
        if (furthestLevel.MapNodeIndex < m_LevelsBeforeFetchEnables)
        {
            return false;
        }

        // Test that we're allowing it
        if (TestSetup.IsSimulating)
        {
            return false;
        }

        bool trigger = false;

        if (!zCurrentUser.instance.hasKey("LastCollectDailyRewardsDate"))
        {
            trigger = true;
        }
        else
        {
            trigger = AppTime.Now >= GetNextFetchTime();
        }
            
        return trigger;
    }

    public void TriggerFTUEWag()
    {
        m_Animator.SetBool(idleHash, false);
        m_Animator.SetTrigger("ftue_wag");
    }

    /// <summary>
    /// Last collection time plus the configured gap, 24 hours by default. A player who never
    /// collected gets now plus the gap, since the stored date defaults to now.
    /// </summary>
    public static DateTime GetNextFetchTime()
    {
        DateTime collectedDailyRewardsDate = zCurrentUser.instance.getDate("LastCollectDailyRewardsDate", "yyyy-MM-ddTHH:mm:ssK", AppTime.Now);
        int hoursBetweenCollections = Config.getValue<int>("OutfitBonusTimeHours", 24);
        collectedDailyRewardsDate = collectedDailyRewardsDate.AddHours(hoursBetweenCollections);

        return collectedDailyRewardsDate;
    }

    /// <summary>
    /// Finds the first rubber-band reward that the current losing streak qualifies for and writes
    /// its index to nReward, which is only written when returning true. A reward is eligible if it
    /// was never won or was last won below the current 50-level tier.
    /// </summary>
    public bool ShouldTriggerRubberBandReward(ref int nReward)
    {
        if (RelationshipModeSetting == RelationshipMode.RelationshipAndDailyBonusOnly 
            || RelationshipModeSetting == RelationshipMode.DailyBonusOnly
            || RelationshipModeSetting == RelationshipMode.RelationshipOff)
        {
            return false;
        }

        bool bValue = false;
        var gameSystem = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
        LevelRuntime level = gameSystem.GetFurthestUnlockedLevel();
        int nOverallLevelIndex = level.OverallLevelIndex;

        // Test that we're allowing it
        int nConfigValue = ZSwrve.instance.GetResourceAttribute<int>("Relationship_Reward", "variant", 0);

        int nConfigLowBound = 0;
        int nConfigHiBound = 0;

        // The remote variant shifts both streak bounds equally: -2 or -4 let entries match shorter
        // streaks, 2 or 5 require longer ones, and other values leave them unchanged.
        switch (nConfigValue)
        {
            case 0:     // control
            case 1:     // Default Fetch/Rubber Band
                break;
            case 2:     // More Early Fetch Rewards
                nConfigLowBound = -2;
                nConfigHiBound = -2;
                break;
            case 3:     // Even More Early Fetch Rewards
                nConfigLowBound = -4;
                nConfigHiBound = -4;
                break;
            case 4:     // Less Early Fetch Rewards
                nConfigLowBound = 2;
                nConfigHiBound = 2;
                break;
            case 5:     // Even Less Early Fetch Rewards
                nConfigLowBound = 5;
                nConfigHiBound = 5;
                break;
        }

        int currentLosingStreak = gameSystem.RoundHistory.GetLosingStreak();

        // Never show RubberBand if you are winning
        if( currentLosingStreak < 0 )
        {
            return bValue;
        }
        
        List<int> prizeHistory = zCurrentUser.instance.getListInt("RubberBandPrize_LastWin");

        // Example: overall level 120 gives tier 2, so a reward last won at level 90 is eligible
        // again and one won at 105 is not. With minimum 2, maximum 4 and variant 2, the range
        // becomes 0 to 2, so a streak of 3 fails that entry.
        int nTier = Mathf.FloorToInt(nOverallLevelIndex / 50.0f);
        int nRubberBandIndex = Mathf.Clamp(nTier, 0, m_RubberBandSeparations.Length - 1);
        var minMax = m_RubberBandSeparations[nRubberBandIndex].m_MinMax;

        for (int i = 0; i < minMax.Length; i++ )
        {
            if (prizeHistory.Count <= i || prizeHistory[i] < (50 * nTier))
            {
                if (minMax[i].m_nMinimumLosses + nConfigLowBound <= currentLosingStreak
                    && currentLosingStreak <= minMax[i].m_nMaximumLosses + nConfigHiBound)
                {
                    nReward = i;
                    return true;
                }
            }
        }

        return bValue;
    }

    /// <summary>
    /// Building the set also records the win in the player's history; the set is then granted at
    /// once through CollectReward instead of through a pickup.
    /// </summary>
    public void StartRubberBand()
    {
        m_bIsRubberBandRewardActive = true;
        m_ActiveRewardSet = GetRubberBandRewardSet();

        CollectReward();
    }

    /// <summary>
    /// Maps the remote variation number to a mode, where the default 0 means full feature; unknown
    /// numbers log an error and fall back to full feature. It then re-evaluates which reward flow
    /// to start.
    /// </summary>
    private void EnableDrawableRelationshipPet()
    {
        int nVariation = ZSwrve.instance.GetResourceAttribute("Relationship_Feature_Overview", "variation", 0);

        switch (nVariation)
        {
            case 0:
            case 1:     // control
                RelationshipModeSetting = RelationshipMode.FullFeature;
                break;
            case 2:     // relationship on, daily on, rubber band off
                RelationshipModeSetting = RelationshipMode.RelationshipAndDailyBonusOnly;
                break;
            case 3:     // relationship on, daily off, rubber band on
                RelationshipModeSetting = RelationshipMode.RelationshipAndRubberbandOnly;
                break;
            case 4:     // relationship off, daily on, rubber band off
                RelationshipModeSetting = RelationshipMode.DailyBonusOnly;
                m_RelationshipPetDrawable.SetActive(false);
                break;
            case 5:     // relationship off, daily off, rubber band off
                RelationshipModeSetting = RelationshipMode.RelationshipOff;
                m_RelationshipPetDrawable.SetActive(false);
                break;
            default:
                RelationshipModeSetting = RelationshipMode.FullFeature;
                Log.Error("EnableDrawableRelationshipPet", "Relationship variation not recognized");
                break;
        }

        OnRelationshipModeChanged();
    }


    /// <summary>
    /// Does nothing while a popup is showing. At most one flow starts per call, with daily checked
    /// first, and in DailyBonusOnly the prize is granted without fetch. The welcome animation runs
    /// after either.
    /// </summary>
    private void OnRelationshipModeChanged()
    {
        if (!UIPopupManager.Instance.IsPopupShowing())
        {
            int unusedReward = 0;
            if (!m_FetchTriggered && ShouldTriggerDailyReward())
            {
                m_FetchTriggered = true;

                if (RelationshipModeSetting == RelationshipMode.DailyBonusOnly)
                {
                    CollectDailyPrize();
                }
                else
                {
                    // First-time players without the skip flag get the tutorial, and map nodes
                    // stay locked until CollectReward.
                    if (!zCurrentUser.instance.getBool("HasSeenFetchFTUE", false) && !ConfigManager.Instance.HasFlag(DebugFlags.SkipTutorial))
                    {
                        FetchFtuePending = true;
                        SagaMap.Get.SetNodesClickable(false);
                    }

                    EnableFetch(0);
                }
            }
            else if (!m_RubberBandTriggered && ShouldTriggerRubberBandReward(ref unusedReward))
            {
                m_RubberBandTriggered = true;
                StartRubberBand();
            }

            StartWelcomeAnimation();
        }
    }

    /// <summary>
    /// Only from Idle, with no dialog queued or showing, and only when the chase manager asks for
    /// it.
    /// </summary>
    private bool ShouldStartPointOut()
    {
        if(m_CurrentState != RelationshipState.Idle)
        {
            return false;
        }
        IChaseManager chaseManager = SubsystemContainerSingleton<GameSystems>.Get<IChaseManager>();
        return !UIPopupManager.Instance.IsAnyDialogQueuedOrShowing() && chaseManager != null && chaseManager.NeedMaxPointOut;
    }

    /// <summary>
    /// Raises the begin event, locks the camera on the character and walks to the next level the
    /// chase manager reports; the returned timer is not used.
    /// </summary>
    private void StartPointOutSequence()
    {
        ZEventSystem.Raise(new BeginRubberBandModeEvent());
        IChaseManager chaseManager = SubsystemContainerSingleton<GameSystems>.Get<IChaseManager>();

        m_CurrentState = RelationshipState.GoingToPointOut;

        SagaMap.Get.LockCameraOnMax();

        int currentLevelIndex;
        TimeSpan time;
        chaseManager.GetNextLevelAndTimer(out currentLevelIndex, out time);

        WalkToXPosition(SagaMap.Get.GetLevelPosition(currentLevelIndex).x);
    }

    /// <summary>
    /// Animation clips report their progress here, and this is where run timing is turned into
    /// acceleration.
    /// </summary>
    private void OnMecanimStateEvent(MecanimTracker.MecanimStateEvent e)
    {
        switch (e.m_StateEvent) 
        {
            // Records when the run start clip ends so InitializeRunVelocity can spread the
            // acceleration over the time left.
            case MecanimTracker.StateEvents.AnimationStart:
                if (m_CurrentRunningState == RunningState.AcceleratingLeft)
                {
                    m_CurrentRunAnimationEndTime = Time.time + RunLeftStartDuration;
                }
                if (m_CurrentRunningState == RunningState.AcceleratingRight)
                {
                    m_CurrentRunAnimationEndTime = Time.time + RunRightStartDuration;
                }
                break;
            // The end of the point-out clip walks the character back to the furthest unlocked
            // level.
            case MecanimTracker.StateEvents.AnimationFinish:

                if (m_CurrentState == RelationshipState.PointingOut)
                {
                    m_CurrentState = RelationshipState.ReturningFromPointOut;

                    var sagaMap = SagaMap.Get;
                    var gameSystems = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
                    var levelRuntime = gameSystems.GetFurthestUnlockedLevel();

                    WalkToXPosition(sagaMap.GetLevelPosition(levelRuntime.OverallLevelIndex).x);
                }
                break;
            case MecanimTracker.StateEvents.RunRightStart:
                InitializeRunVelocity();
                break;
            case MecanimTracker.StateEvents.RunLeftStart:
                InitializeRunVelocity();
                break;
            // Sets the deceleration that brings the current speed to zero over the stop part.
            // Example: a speed of -4 and 0.4335 s give +9.23 per second squared. The ball is also
            // re-placed at the character's ball point.
            case MecanimTracker.StateEvents.RunLeftStop:
                float decelerationTimeLeft = RunLeftStopDuration * m_NormalizedRunLeftStopTime;
                m_CurrentAcceleration = -m_CurrentVelocity / decelerationTimeLeft;
                m_CurrentRunningState = RunningState.DeceleratingLeft;

                if (m_FetchBallInstance != null)
                {
                    m_FetchBallInstance.transform.position = m_FetchBallTransform.position;
                }
                break;
            case MecanimTracker.StateEvents.RunRightStop:
                float decelerationTimeRight = RunRightStopDuration * m_NormalizedRunRightStopTime;
                m_CurrentAcceleration = -m_CurrentVelocity / decelerationTimeRight;
                m_CurrentRunningState = RunningState.DeceleratingRight;

                if (m_FetchBallInstance != null)
                {
                    m_FetchBallInstance.transform.position = m_FetchBallTransform.position;
                }
                break;
            // Each loop cycle uses one step; at zero the animator is told to stop, which later
            // sends the run-stop event.
            case MecanimTracker.StateEvents.RunLoopExecution:
                m_RunStepsRemaining = Math.Max(0, m_RunStepsRemaining - 1);
                if (m_RunStepsRemaining == 0)
                {
                    StartToDecelerate();
                }
                break;
            case MecanimTracker.StateEvents.ShowBall:
                OnShowBall();
                break;
            case MecanimTracker.StateEvents.HideBall:
                OnHideBall();
                break;
            // The end of the fetch animation shows the pickup, or collects if one already exists.
            case MecanimTracker.StateEvents.FetchFinished:
                OnRewardCompletedEvent(null);
                break;
            case MecanimTracker.StateEvents.ScratchStarted:
                m_ScratchAnimationStarted = true;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Example: a target velocity of -4 with 0.2 s of start clip left gives -20 per second squared,
    /// reaching -4 as the clip ends, where Update clamps it. With no loop steps planned, the stop
    /// is requested at once.
    /// </summary>
    private void InitializeRunVelocity()
    {
        if (m_CurrentRunningState == RunningState.AcceleratingLeft)
        {
            float accelerationTimeLeft = m_CurrentRunAnimationEndTime - Time.time;
            m_CurrentAcceleration = m_TargetVelocity / accelerationTimeLeft;
        }
        if (m_CurrentRunningState == RunningState.AcceleratingRight)
        {
            float accelerationTimeLeft = m_CurrentRunAnimationEndTime - Time.time;
            m_CurrentAcceleration = m_TargetVelocity / accelerationTimeLeft;
        }

        if (m_RunStepsRemaining == 0)
        {
            StartToDecelerate();
        }
    }

    /// <summary>
    /// Projects the camera x onto the line from the first to the last relationship location.
    /// Example: first x 0, last x 10 and camera x 4 give ratio 0.4, the point 40 percent along. The
    /// ratio is not clamped, so a camera outside the span extrapolates; equal end x values give the
    /// first location, and no locations give the zero vector.
    /// </summary>
    private Vector3 CalculateMaxIdealPosition()
    {
        List<Transform> orderedLocations = SagaMap.Get.OrderedRelationshipLocations();
        Camera camera = SagaMap.Get.Camera;
        if(orderedLocations != null && orderedLocations.Count > 0)
        {
            Transform first = orderedLocations[0];
            Transform last = orderedLocations[orderedLocations.Count - 1];

            float cameraRatioToMax = 0;
            if (last.position.x != first.position.x)
            {
                cameraRatioToMax = (camera.transform.position.x - first.position.x) / (last.position.x - first.position.x);
            }

            Vector3 differenceVec = (last.position - first.position);           
            return first.position + (differenceVec * cameraRatioToMax);
        }

        return default(Vector3);
    }

    /// <summary>
    /// Disallowed gift types, and lives for a player with unlimited lives, are replaced by
    /// m_FallbackBonus, so each call adds exactly one item.
    /// </summary>
    private void AddPrize(RewardSet rewardSet, RewardItem item)
    {
        if (zFriendFlixUser.isGiftAllowed(item.m_GiftType))
        {
            if (item.m_GiftType == zFriendFlixUser.GiftTypes.life && SubsystemContainerSingleton<GameSystems>.Get<IPlayerLives>().HasPurchasedUnlimitedLives)
            {
                rewardSet.m_RewardItems.Add(m_FallbackBonus);
                return;
            }

            rewardSet.m_RewardItems.Add(item);
        }
        else
        {
            rewardSet.m_RewardItems.Add(m_FallbackBonus);
        }
    }

    /// <summary>
    /// Turns the configured tables into variants and keeps the resolved ones; a null config logs an
    /// error and leaves the previous list.
    /// </summary>
    private void CreateFetchRewardTables()
    {
        List<FetchRewardTable> fetchRewardTables = GAEHelper.AppConfig.fetchRewardTables;
        if (fetchRewardTables != null)
        {
            List<IDefinitionVariant> variants = fetchRewardTables.ConvertToVariants();
            Func<IDefinitionVariant, FetchRewardTable> map = delegate(IDefinitionVariant definitionVariant)
            {
                return (FetchRewardTable)definitionVariant;
            };
            m_FetchRewardTables = variants.ProcessDefinitionVariants(map);
        }
        else
        {
            Log.Error("CreateFetchRewardTables", "GAEHelper.Instance.Definitions.fetchRewardTables was null");
        }
    }

    /// <summary>
    /// Keeps only the reward item ids from the definitions; a null config leaves the previous list
    /// without logging.
    /// </summary>
    private void CreateRubberBandRewards()
    {
        List<RubberBandRewardDefinition> rubberBandRewards = GAEHelper.AppConfig.rubberBandRewards;
        if (rubberBandRewards != null)
        {
            List<IDefinitionVariant> variants = rubberBandRewards.ConvertToVariants();
            Func<IDefinitionVariant, RewardItem> map = delegate(IDefinitionVariant definitionVariant)
            {
                RubberBandRewardDefinition rubberBandRewardDefinition = (RubberBandRewardDefinition)definitionVariant;
                return new RewardItem(rubberBandRewardDefinition.rewardItemId);
            };
            m_RubberBandRewards = variants.ProcessDefinitionVariants(map);
        }
    }

    /// <summary>
    /// A new catalog may change the definitions, so both lists are rebuilt.
    /// </summary>
    private void OnCatalogDownloaded(CatalogDownloadedEvent e)
    {
        CreateRubberBandRewards();
        CreateFetchRewardTables();
    }

    /// <summary>
    /// Picks today's reward using the local day of week as an index, Sunday 0 to Saturday 6. A list
    /// too short for that index, or no rewards at all, yields just m_FallbackBonus.
    /// </summary>
    private RewardSet GetFetchDailyReward()
    {
        RewardSet rewardSet = new RewardSet(new List<RewardItem>(), string.Empty);
        rewardSet.m_RewardMsg = "#Relationship_DailyReward";

        FetchRewards fetchRewards = GetFetchRewards();
        if(fetchRewards != null)
        {
            DateTime now = AppTime.Now.ToLocalTime();
            int dayOfWeek = (int)now.DayOfWeek;
            List<string> dailyRewards = fetchRewards.dailyRewards;

            if (dailyRewards.Count > dayOfWeek)
            {
                string dailyRewardId = dailyRewards[dayOfWeek];
                RewardItem dailyReward = new RewardItem(dailyRewardId);
                if (dailyReward != null)
                {
                    AddPrize(rewardSet, dailyReward);
                }
            }
        }

        if (rewardSet.m_RewardItems.Count == 0)
        {
            rewardSet.m_RewardItems.Add(m_FallbackBonus);
        }

        return rewardSet;
    }

    /// <summary>
    /// Grants every weekly item directly; nothing is granted when the list is empty.
    /// </summary>
    private void CollectWeeklyBonus()
    {
        RewardSet rewardSet = new RewardSet(new List<RewardItem>(), string.Empty);
        rewardSet.m_RewardMsg = "#Relationship_DailyReward";

        FetchRewards fetchRewards = GetFetchRewards();
        if (fetchRewards != null)
        {
            List<string> weeklyBonus = fetchRewards.weeklyBonus;
            foreach (string weeklyRewardId in weeklyBonus)
            {
                RewardItem reward = new RewardItem(weeklyRewardId);
                if (reward != null)
                {
                    AddPrize(rewardSet, reward);
                }
            }
        }

        if (rewardSet.m_RewardItems.Count > 0)
        {
            zCrazyKitchenCredits.AddCredit(rewardSet, "DailyReward");
        }
    }

    /// <summary>
    /// Returns the first table whose window strictly contains the current local time, from
    /// startTime to durationWeeks * 7 days later; otherwise it returns the default from config. An
    /// unparseable startTime becomes DateTime.MinValue.
    /// </summary>
    private FetchRewards GetFetchRewards()
    {
        FetchRewards fetchRewards = null;

        foreach (FetchRewardTable fetchRewardTable in m_FetchRewardTables)
        {
            DateTime startTime = DateTime.MinValue;
            DateTime.TryParse(fetchRewardTable.startTime, out startTime);
            DateTime currentTime = AppTime.Now.ToLocalTime();
            if (currentTime > startTime && currentTime < startTime.AddDays(fetchRewardTable.durationWeeks * 7))
            {
                fetchRewards = fetchRewardTable.fetchRewards;
                break;
            }
        }

        if (fetchRewards == null)
        {
            fetchRewards = GAEHelper.AppConfig.defaultFetchRewards;
        }

        return fetchRewards;
    }

    /// <summary>
    /// Replaces any old ball with a new one at the fetch button, under this object's parent; the
    /// int argument is not read.
    /// </summary>
    public void EnableFetch(int dummy)
    {
        DestroyFetchBall();

        GameObject newBall = Prefabber.Build(m_FetchBallPrefab, transform.parent, true);
        newBall.transform.position = m_FetchButtonTransform.position;
        m_FetchBallInstance = newBall.GetComponent<RewardBall>();
    }

    /// <summary>
    /// Grants today's daily reward without fetch, as used in DailyBonusOnly mode.
    /// </summary>
    public void CollectDailyPrize()
    {
        RewardSet rewardSet = GetFetchDailyReward();
        CollectDailyPrize(rewardSet);
    }

    /// <summary>
    /// Grants the set, logs it, updates the daily streak and stamps the collection time, then
    /// removes the ball and the pickup.
    /// </summary>
    private void CollectDailyPrize(RewardSet rewardSet)
    {
        // Since we don't go through the normal UI flow, collect one of the prizes that we got for Analytics
        Dictionary<zFriendFlixUser.GiftTypes, int> collectedRewards = new Dictionary<zFriendFlixUser.GiftTypes, int>();
        for (int i = 0; i < rewardSet.m_RewardItems.Count; i++)
        {
            collectedRewards.Add(rewardSet.m_RewardItems[i].m_GiftType, rewardSet.m_RewardItems[i].m_Quantity);
        }

        AnalyticsService.LogCustomEvent_FeatureInteraction("DailyBonus", "SagaMap", "Accept", collectedRewards);

        zCrazyKitchenCredits.AddCredit(rewardSet, "DailyReward");

        // Streak rule: a collection within one day after the next fetch time counts on, and a
        // later one resets the count to 0. Example with a 24 hour gap: last collected Monday
        // 10:00, next fetch Tuesday 10:00, so the count rises until Wednesday 10:00. This must run
        // before the new date is saved below.
        DateTime dailyRewardDate = GetNextFetchTime();
        DateTime dateTime = dailyRewardDate.AddDays(1.0);
        if (dateTime > AppTime.Now)
        {
            zCurrentUser.instance.addInt("DailyRewardTreasuresCollected", 1, 0, UserDataStore.LocalAndServer);
        }
        else
        {
            zCurrentUser.instance.setInt("DailyRewardTreasuresCollected", 0, UserDataStore.LocalAndServer);
        }

        // The weekly bonus comes only on a local Saturday with at least 7 counted collections; the
        // count then restarts.
        if (AppTime.Now.ToLocalTime().DayOfWeek == DayOfWeek.Saturday && zCurrentUser.instance.getInt("DailyRewardTreasuresCollected", 0, UserDataStore.LocalAndServer) >= 7)
        {
            CollectWeeklyBonus();
            zCurrentUser.instance.setInt("DailyRewardTreasuresCollected", 0, UserDataStore.LocalAndServer);
        }

        zCurrentUser.instance.setDate("LastCollectDailyRewardsDate", AppTime.Now, "yyyy-MM-ddTHH:mm:ssK");
        zCurrentUser.instance.setBool("HasSeenFetchFTUE", true);
        zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Collected Daily Fetch Reward");

        DestroyFetchBall();

        if(m_TreasureInstance)
        {
            Destroy(m_TreasureInstance);
            m_TreasureInstance = null;
        }

        SagaMap.Get.DailyBonusFinished();
        m_bIsDailyRewardActive = false;
    }

    /// <summary>
    /// Records the furthest unlocked level as the last win for the chosen reward, padding the
    /// history with zeros, and adds that reward if the index exists. Modes without rubber band, or
    /// no qualifying streak, return an empty set.
    /// </summary>
    private RewardSet GetRubberBandRewardSet()
    {
        RewardSet rewardSet = new RewardSet(new List<RewardItem>(), string.Empty);
        rewardSet.m_RewardMsg = "#Relationship_RubberbandReward";

        if (RelationshipModeSetting == RelationshipMode.RelationshipAndDailyBonusOnly || RelationshipModeSetting == RelationshipMode.DailyBonusOnly)
        {
            return rewardSet;
        }

        int nReward = 0;
        bool bTrigger = ShouldTriggerRubberBandReward(ref nReward);

        if (bTrigger)
        {
            List<int> prizeHistory = zCurrentUser.instance.getListInt("RubberBandPrize_LastWin");
            while (prizeHistory.Count <= nReward)
            {
                prizeHistory.Add(0);
            }

            var gameSystems = SubsystemContainerSingleton<GameSystems>.Get<IPlayerProgress>();
            LevelRuntime level = gameSystems.GetFurthestUnlockedLevel();

            prizeHistory[nReward] = level.OverallLevelIndex;

            zCurrentUser.instance.setListInt("RubberBandPrize_LastWin", prizeHistory);

            if (nReward < m_RubberBandRewards.Count)
            {
                AddPrize(rewardSet, m_RubberBandRewards[nReward]);
            }
            else
            {
                Log.Warning("GetRubberBandRewardSet", "reward index was not in range of m_RubberBandRewards rewards, nReward: {0}, m_RubberBandRewards: {1}", nReward, m_RubberBandRewards.Count);
            }
        }

        return rewardSet;
    }

    /// <summary>
    /// Mirrors the daily flow: grants and logs the set, saves the tutorial flag, removes the
    /// pickup, and ends rubber-band mode only if the state shows it was entered.
    /// </summary>
    private void CollectRubberBandReward(RewardSet rewardSet)
    {
        // Since we don't go through the normal UI flow, collect one of the prizes that we got for Analytics
        Dictionary<zFriendFlixUser.GiftTypes, int> collectedRewards = new Dictionary<zFriendFlixUser.GiftTypes, int>();
        for (int i = 0; i < rewardSet.m_RewardItems.Count; i++)
        {
            collectedRewards.Add(rewardSet.m_RewardItems[i].m_GiftType, rewardSet.m_RewardItems[i].m_Quantity);
        }

        AnalyticsService.LogCustomEvent_FeatureInteraction("RubberBand", "SagaMap", "Accept", collectedRewards);

        zCrazyKitchenCredits.AddCredit(rewardSet, "Relationship_Reward");

        zCurrentUser.instance.setBool("HasSeenRubberBandFTUE", true);
        zCurrentUser.instance.save(UserDataStore.LocalAndServer, "Collected Rubber Band Reward");

        if (m_TreasureInstance)
        {
            Destroy(m_TreasureInstance);
            m_TreasureInstance = null;
        }

        if (m_CurrentState != RelationshipState.Idle)
        {
            ZEventSystem.Raise(new EndRubberBandModeEvent());
            m_CurrentState = RelationshipState.Idle;
        }
    }

    public void TriggerAudio(string audioAsset)
    {
        AudioController.Play(audioAsset);
    }
}
