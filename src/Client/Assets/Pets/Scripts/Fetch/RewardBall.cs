/*
 * Drives a fetch ball through a state machine: it animates in, acts as a button that starts fetch
 * mode, and then in the Waiting state lets the player drag and flick it. Input listeners change
 * the state and record recent pointer samples. On release, those samples become a swipe velocity
 * that either aims a straight throw at one of three catch spots near the pet's fetch collider or,
 * if the swipe misses, launches the ball under gravity. Update moves the ball each frame according
 * to the state. The tutorial popups, hand and arrow appear only while the user's flag for having
 * seen the fetch tutorial is false.
 */
using System.Collections.Generic;
using leash.core.logging;
using leash.core.subsystems;
using leash.game.puzzle;
using UnityEngine;

// Base logic for moving the reward ball
public class RewardBall : MonoBehaviour
{
    /// <summary>
    /// Seconds a successful throw takes to reach its catch spot; used both to derive the throw
    /// velocity and to time the scale change during flight.
    /// </summary>
    private const float kTimeUntilCatch = 0.7f;

    public float m_ForceMultiply;
    public float m_NormalScale;
    public float m_DraggingScale;
    public float m_ThrowingScale;
    /// <summary>
    /// Maximum number of pointer samples kept for the swipe; older samples are dropped first.
    /// </summary>
    public int m_SmoothingFrames;
    public float kSwipeThreshold;
    public GameObject m_ClickableGlow;
    public Animator m_Animator;
    public float m_Timeout = 10;
    public GameObject m_Shadow;

    [Header("FTUE Stuff")]
    public GameObject m_HandPrefab;
    public GameObject m_ArrowPrefab;
    public Transform m_TutorialLocator;

    /// <summary>
    /// Set in Start and cleared both in OnDisable and by the shutdown hook.
    /// </summary>
    public static RewardBall instance { get; private set; }
    public Collider m_Collider;

    /// <summary>
    /// Triggers on the pet's animator, chosen by which catch spot a throw aims at or by a failed
    /// throw.
    /// </summary>
    private int fetchUpHash = Animator.StringToHash("fetchJumpCenter");
    private int fetchRightHash = Animator.StringToHash("fetchJumpLeft");
    private int fetchLeftHash = Animator.StringToHash("fetchJumpRight");
    private int fetchFailedHash = Animator.StringToHash("fetchFail");
    private int animateInHash = Animator.StringToHash("animateIn");

    /// <summary>
    /// Recent drag samples, filled only while Dragging and emptied on release when there were at
    /// least two.
    /// </summary>
    private Queue<InputMoveEvent> m_MoveQueue = new Queue<InputMoveEvent>();

    private State m_CurrentState = State.AnimatingIn;

    /// <summary>
    /// Depth from camera to ball, fixed once in Start, so every ScreenToWorldPoint call maps screen
    /// points onto the ball's plane.
    /// </summary>
    private float m_DistanceFromCamera = 0;

    /// <summary>
    /// Applied only to failed throws; successful throws fly in a straight line.
    /// </summary>
    private readonly Vector3 kGravity = new Vector3(0, -40, 0);

    /// <summary>
    /// Added to the fetch collider's position to give the three catch spots a successful throw can
    /// aim at.
    /// </summary>
    private readonly Vector3 kCatchOffsetCenter = new Vector3(-2.3f, 2.2f, 0);
    private readonly Vector3 kCatchOffsetRight = new Vector3(-4.0f, 2.9f, 0);
    private readonly Vector3 kCatchOffsetLeft = new Vector3(1.0f, 2.2f, 0);
    private float m_TimeThrown;
    private Vector3 m_Velocity;
    private bool m_UseGravity;
    private GameObject m_HandInstance;
    private GameObject m_ArrowInstance;
    private bool m_HasDisplayedFtue;
    private Vector2 m_LastPosition;
    private ZEventBank m_EventBank;
    private bool m_IsInFTUE = false;

    #region MonoBehavior Lifecycle

    private void Start()
    {
        UIGlobal.setActiveSafe(m_ClickableGlow, false);
        UIGlobal.setActiveSafe(m_Shadow, true);

        m_HasDisplayedFtue = false;

        m_DistanceFromCamera = transform.position.z - SagaMap.Get.Camera.transform.position.z;

        instance = this;
        // Clears the static instance at shutdown as well as on disable.
        SubsystemContainerSingleton<GameSystems>.Get<leash.core.shutdown.IShutdownHook>().AddHook(
            () =>
            {
                instance = null;
            });

        // This class only reads this flag and never sets it, so the tutorial repeats until
        // something else marks it as seen.
        if (!zCurrentUser.instance.getBool("HasSeenFetchFTUE", false, UserDataStore.LocalAndServer))
        {
            // Don't set it in user prefs.
            m_IsInFTUE = true;
        } else
        {
            m_IsInFTUE = false;
        }

        // Without an animator there is no intro animation, so the ball goes straight to the Button
        // state.
        if (m_Animator != null){
            m_CurrentState = State.AnimatingIn;
            m_Animator.SetTrigger(animateInHash);
        } else
        {
            OnAnimateInFinished();
        }
    }

    // Preps the ball for a throw
    public void PrepareForThrow()
    {
        // In Waiting, the next press on the ball starts a drag rather than fetch mode.
        m_CurrentState = State.Waiting;
        UIGlobal.setActiveSafe(m_ClickableGlow, false);

        // FTUE Stuff
        if (m_IsInFTUE)
        {
            UIManager.Get.ShowFetchFTUEPopup("#Fetch_Header",  "#FTUE_GrabBall");
            m_HasDisplayedFtue = true;

            if (m_HandInstance != null)
            {
                m_HandInstance.SetActive(true);
            } else if (m_HandPrefab != null)
            {
                m_HandInstance = Prefabber.Build(m_HandPrefab, m_TutorialLocator, true);
            }
        }
    }

    // Called when fetch throw has finished and ball is in the player's hand
    public void Reset()
    {
        if (m_HasDisplayedFtue)
        {
            UIManager.Get.HideFetchFTUEPopup();
            m_HasDisplayedFtue = false;
        }

        transform.localScale = new Vector3(m_NormalScale, m_NormalScale, m_NormalScale);
        UIGlobal.setActiveSafe(m_Shadow, true);
        m_CurrentState = State.Waiting;

        // StartDragging destroys the hand, so after the first throw it is null again and the
        // throw-again prompt and hand come back here.
        if (m_HandPrefab != null && m_HandInstance == null)
        {
            if (m_IsInFTUE)
            {
                UIManager.Get.ShowFetchFTUEPopup("#Fetch_Header", "#FTUE_ThrowAgain");
                m_HasDisplayedFtue = true;
                m_HandInstance = Prefabber.Build(m_HandPrefab, m_TutorialLocator, true);
            }
        }
    }

    private void OnEnable()
    {
        // The listeners live only while the component is enabled; OnDisable removes them all.
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<InputStartEvent>(OnInputStartEvent),
            ZEventBank.Listener<InputStopEvent>(OnInputStopEvent),
            ZEventBank.Listener<InputMoveEvent>(OnInputMoveEvent)
            );
    }

    // Called directly when the move in anim is complete
    public void OnAnimateInFinished()
    {
        // In the Button state, a press on the ball starts fetch mode instead of a drag.
        m_CurrentState = State.Button;
        UIGlobal.setActiveSafe(m_ClickableGlow, true);

        if (m_IsInFTUE && m_HandPrefab != null)
        {
            m_HandInstance = Prefabber.Build(m_HandPrefab, m_TutorialLocator, true);
        }
    }

    // Mouse move
    private void OnInputMoveEvent(InputMoveEvent e)
    {
        if (m_CurrentState == State.Dragging)
        {
            // Update reads this each frame to place the ball under the pointer.
            m_LastPosition = e.posTime.m_vPos;

            m_MoveQueue.Enqueue(e);
            // Keeps a sliding window; with m_SmoothingFrames of 5, the sixth sample pushes out the
            // oldest.
            while (m_MoveQueue.Count > m_SmoothingFrames)
            {
                m_MoveQueue.Dequeue();
            }
        }
    }

    // Mouse up
    private void OnInputStopEvent(InputStopEvent e)
    {
        if (m_CurrentState != State.Dragging)
        {
            return;
        }

        // If the swipe is too short to throw, the state stays Waiting so the player can grab the
        // ball again.
        m_CurrentState = State.Waiting;

        if (m_HasDisplayedFtue)
        {
            UIManager.Get.HideFetchFTUEPopup();
            m_HasDisplayedFtue = false;
        }

        if (m_ArrowInstance != null)
        {
            Destroy(m_ArrowInstance);
            m_ArrowInstance = null;
        }

        var accumulatedDelta = Vector2.zero;
        var swipeAmount = Vector3.zero;
        Vector2 swipeVelocity = Vector2.zero;
        var queueAsArray = m_MoveQueue.ToArray();
        // A delta needs at least two samples; with fewer, nothing is thrown, but the scale below
        // still switches to the throwing scale.
        if (queueAsArray.Length > 1)
        {
            var timeDelta = queueAsArray[queueAsArray.Length - 1].posTime.m_fTime - queueAsArray[0].posTime.m_fTime;

            for (var i = 1; i < queueAsArray.Length; i++)
            {
                // The sum of consecutive differences equals last minus first, e.g. samples (0,0),
                // (10,5), (30,20) give (30,20).
                accumulatedDelta += queueAsArray[i].posTime.m_vPos - queueAsArray[i - 1].posTime.m_vPos;
            }

            // Subtracting the world point of the screen origin turns a pixel delta into a
            // world-space delta at the ball's depth.
            swipeAmount = (SagaMap.Get.Camera.ScreenToWorldPoint(new Vector3(accumulatedDelta.x, accumulatedDelta.y, m_DistanceFromCamera)) - 
                SagaMap.Get.Camera.ScreenToWorldPoint(new Vector3(0, 0, m_DistanceFromCamera)));

            // If timeDelta is zero this quotient is not finite, but it is used only inside the
            // branch below, which requires timeDelta > 0.
            swipeVelocity = swipeAmount / timeDelta;

            m_MoveQueue.Clear();

            if (timeDelta > 0)
            {
                m_CurrentState = State.Throwing;
                ZEventSystem.Raise(new FetchBallThrownEvent());
                m_TimeThrown = Time.time;

                SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().PlaySFX("sfx_map_fetch_throw", Assets.Pets.Scripts.SFXFlags.None);

                // The catch positions are based off of the collider
                var left = Relationship.Instance.m_FetchCollider.transform.position + kCatchOffsetLeft;
                var right = Relationship.Instance.m_FetchCollider.transform.position + kCatchOffsetRight;
                var center = Relationship.Instance.m_FetchCollider.transform.position + kCatchOffsetCenter;

                var fromThrowToLeft = left - transform.position;
                var fromThrowToCenter = center - transform.position;
                var fromThrowToRight = right - transform.position;

                // Check if we're going to fail (going to far left or right, went down, or not enough up velocity
                if (fromThrowToLeft.x < 0 || fromThrowToRight.x > 0 || fromThrowToCenter.y < 0 || swipeVelocity.y < 0)
                {
                    // A failed throw keeps the raw swipe velocity (z is 0) and turns on gravity,
                    // so Update makes it fall and bounce.
                    m_Velocity = swipeVelocity;
                    m_UseGravity = true;

                    Relationship.Instance.m_Animator.SetTrigger(fetchFailedHash);
                }
                else
                {
                    float deltaLeft, deltaCenter, deltaRight;

                    // The cross product's magnitude is |v|·|d|·sin of their angle, so a smaller
                    // value means the swipe points closer to that spot. Ties go to right, then
                    // center: left must be strictly smallest, and right must be strictly below
                    // center.
                    var dis = Vector3.Cross(swipeVelocity, left - transform.position);
                    deltaLeft = dis.magnitude;

                    var disCenter = Vector3.Cross(swipeVelocity, center - transform.position);
                    deltaCenter = disCenter.magnitude;

                    var disRight = Vector3.Cross(swipeVelocity, right - transform.position);
                    deltaRight = disRight.magnitude;

                    if (deltaLeft < deltaCenter && deltaLeft < deltaRight)
                    {
                        StartSuccessfulThrow(kCatchOffsetLeft);

                        Relationship.Instance.m_Animator.SetTrigger(fetchLeftHash);
                    }
                    else if (deltaRight < deltaCenter)
                    {
                        StartSuccessfulThrow(kCatchOffsetRight);

                        Relationship.Instance.m_Animator.SetTrigger(fetchRightHash);
                    }
                    else
                    {
                        StartSuccessfulThrow(kCatchOffsetCenter);

                        Relationship.Instance.m_Animator.SetTrigger(fetchUpHash);
                    }
                }
            }
        }

        // Applied whatever the outcome, including releases with too few samples.
        transform.localScale = new Vector3(m_ThrowingScale, m_ThrowingScale, m_ThrowingScale);
    }

    // Start drag event - mouse down
    private void OnInputStartEvent(InputStartEvent e)
    {
        // Presses count only in the Button or Waiting state, and only when no popup dialog is
        // queued or showing.
        if (m_Collider != null && e != null && (m_CurrentState == State.Button || m_CurrentState == State.Waiting) && !Singleton<leash.game.ui.UIPopupManager>.Instance.IsAnyDialogQueuedOrShowing())
        {
            Ray ray = Camera.main.ScreenPointToRay(e.start);
            var hit = new RaycastHit();
            // The ray is tested against the ball's own collider, up to 100 units.
            var done = m_Collider.Raycast(ray, out hit, 100f);
            
            if (done)
            {
                if (m_CurrentState == State.Button)
                {
                    // Start fetch mode
                    SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().PlaySFX("ui_button_map_fetch", Assets.Pets.Scripts.SFXFlags.None);
                    StartFetchMode();
                }
                else if (m_CurrentState == State.Waiting)
                {
                    // Start dragging the ball
                    StartDragging(e.start);
                }
            }
        }
    }

    // Enable fetch mode
    private void StartFetchMode()
    {
        if (m_IsInFTUE)
        {
            UIManager.Get.HideFetchFTUEPopup();
        }

        UIGlobal.setActiveSafe(m_ClickableGlow, false);
        // Deactivating runs OnDisable, which clears the static instance, tutorial objects and
        // input listeners.
        gameObject.SetActive(false);

        if (!m_IsInFTUE)
        {
            // Outside the tutorial, general input is turned off when fetch mode begins.
            ZEventSystem.Raise(new DisableInputEvent());
        }
        
        ZEventSystem.Raise(new BeginFetchModeEvent());
    }

    // Begin dragging. Puts in state and causes a scale change
    private void StartDragging(Vector2 startPosition)
    {
        m_CurrentState = State.Dragging;
        m_LastPosition = startPosition;

        transform.localScale = new Vector3(m_DraggingScale, m_DraggingScale, m_DraggingScale);

        UIGlobal.setActiveSafe(m_Shadow, false);

        // The hand hint is removed as soon as a drag starts; during the tutorial the arrow
        // replaces it.
        if (m_HandInstance != null)
        {
            Destroy(m_HandInstance);
            m_HandInstance = null;
        }


        if (m_IsInFTUE)
        {
            UIManager.Get.ShowFetchFTUEPopup("#Fetch_Header", "#FTUE_ThrowBall");
            m_HasDisplayedFtue = true;

            if (m_ArrowPrefab != null && m_ArrowInstance == null)
            {
                m_ArrowInstance = Prefabber.Build(m_ArrowPrefab, m_TutorialLocator, true);
            }
        }
    }

    private void OnDisable()
    {
        if (m_ArrowInstance != null)
        {
            Destroy(m_ArrowInstance);
        }

        if (m_HandInstance != null)
        {
            Destroy(m_HandInstance);
        }

        if (m_HasDisplayedFtue)
        {
            UIManager.Get.HideFetchFTUEPopup();
        }

        // The instance is cleared on every disable, including after a throw leaves the screen.
        instance = null;

        // The bank is created in OnEnable, so it exists here.
        m_EventBank.RemoveAll();
    }

    // Moves the ball around
    private void Update()
    {
        if (m_CurrentState == State.Dragging)
        {
            // The ball follows the last pointer position at its fixed depth from the camera.
            var newPosition = SagaMap.Get.Camera.ScreenToWorldPoint(new Vector3(m_LastPosition.x, m_LastPosition.y, m_DistanceFromCamera));
            transform.position = newPosition;
        } else if (m_CurrentState == State.Throwing)
        {
            // Handle forces
            var newPosition = transform.position + (m_Velocity * Time.deltaTime);
            // The position uses the velocity from before this frame's gravity step, so gravity
            // affects movement from the next frame on.
            if (m_UseGravity)
            {
                m_Velocity += (kGravity * Time.deltaTime);
            }

            // The ground is y = 0; the position is clamped and any downward velocity is reflected
            // without loss, so a failed throw keeps bouncing.
            if (newPosition.y <= 0)
            {
                newPosition.y = 0;

                if (m_Velocity.y < 0)
                {
                    m_Velocity = new Vector3(m_Velocity.x, -m_Velocity.y, m_Velocity.z);
                    SubsystemContainerSingleton<GameSystems>.Get<Assets.Pets.Scripts.IAudioManager>().PlaySFX("sfx_map_fetch_fail_ball_bounce", Assets.Pets.Scripts.SFXFlags.None);
                }

                // A ball with no sideways speed is nudged 3 units per second to the right so it
                // doesn't bounce in place.
                if (m_Velocity.x == 0)
                {
                    m_Velocity.x = 3;
                }
            }

            transform.position = newPosition;

            // Mathf.Lerp clamps t to 0..1; for example, 0.35 s after the throw t is 0.5, giving
            // the midpoint between the dragging and throwing scales, which then holds.
            var clampedChange = Mathf.Lerp(m_DraggingScale, m_ThrowingScale, (Time.time - m_TimeThrown) / kTimeUntilCatch);
            transform.localScale = new Vector3(clampedChange, clampedChange, clampedChange);

            // Check if we're off the screen
            if (SagaMap.Get.Camera.WorldToViewportPoint(transform.position).y > 1.1f)
            {
                // The ball is deactivated once it rises 10% above the top of the view. A
                // successful throw keeps its constant velocity past the catch spot until this
                // happens.
                gameObject.SetActive(false);
            }
        }
    }

    // Calculate the excalty velocity we need to catch the ball at the right spot, then throw the ball
    private void StartSuccessfulThrow(Vector3 goalOffset)
    {
        // Targets the fetch collider's current position, not the position it had at release.
        var goalLocation = Relationship.Instance.m_FetchCollider.transform.position + goalOffset;

        // A constant velocity arrives exactly after kTimeUntilCatch; e.g. a goal 3.5 units right
        // and 7 up gives (5, 10) per second for 0.7 s.
        var velX = (goalLocation.x - transform.position.x) / kTimeUntilCatch;
        var velY = (goalLocation.y - transform.position.y) / kTimeUntilCatch;
        m_Velocity = new Vector3(velX, velY, 0);

        m_UseGravity = false;

        // Achievement progress is counted once for each successful throw and never for failed
        // ones.
        AchievementTracker.Instance.UpdateAchievementProgress(AchievementInfo.AchievementType.PlayFetch, 1);
    }
    #endregion

    /// <summary>
    /// Flow: AnimatingIn, then Button; after fetch mode begins, Waiting, Dragging and Throwing,
    /// with Reset or PrepareForThrow returning the ball to Waiting.
    /// </summary>
    public enum State
    {
        AnimatingIn,
        Button,
        Waiting,
        Dragging,
        Throwing,
    }
}
