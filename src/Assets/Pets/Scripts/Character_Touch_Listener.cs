using leash.core.subsystems;
using leash.game.ui;
using UnityEngine;
/// <summary>
/// Detect when to send out a 'CharacterTouchEvent'. This script needs a collider on it, place it on the
/// character(s) so the character can be touched
/// </summary>
public class Character_Touch_Listener : MonoBehaviour
{
    private Collider m_Collider; //the collider on the object

    public string m_Character; //the name of the character this script is on

    public Collider CollisionBox
    {
        get
        {
            return m_Collider;
        }
    }

    private void Start()
    {
        // The collider is read in Start but the listener is added in OnEnable, so taps before
        // Start are dropped by the null check.
        m_Collider = GetComponent<Collider>();
    }

    private void OnEnable()
    {
        ZEventSystem.AddListener<InputGestureEvent>(OnInputMoveEvent);
    }

    private void OnDisable()
    {
        ZEventSystem.RemoveListener<InputGestureEvent>(OnInputMoveEvent);
    }

    //cast a ray to check if the collider hits the ray
    private void OnInputMoveEvent(InputGestureEvent e)
    {
        //make sure we are ready and everything is calm for the raycast
        if (m_Collider == null || e == null || e.gesture != InputGestureEvent.eGesture.Tap)
            return;

        IUIGlobal uiGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
        // Taps are ignored when there is no UI subsystem, while a modal dialog is up, or while any
        // popup is queued or showing.
        if (uiGlobal == null || uiGlobal.isModalDialogActive() || Singleton<UIPopupManager>.Instance.IsAnyDialogQueuedOrShowing())
        {
            return;
        }

        //create the ray to check
        Ray raycast;
        // Inside a puzzle, the scene camera is used instead of Camera.main.
        if (Puzzle.get != null)
        {
            raycast = ZEnvironment.get.m_SceneCamera.ScreenPointToRay(e.start);
        }
        else
        {
            raycast = Camera.main.ScreenPointToRay(e.start);
        }

        //make sure the settings panel didn't catch the event
        if (SettingsPanelTouchCheck.Get != null)
        {
            RaycastHit hit = new RaycastHit();
            // A settings panel hit within 100 units consumes the tap, so the character behind the
            // panel does not react.
            bool collided = SettingsPanelTouchCheck.Get.m_Collider.Raycast(raycast, out hit, 100f);

            //if we didnt collide, do rest of check
            if (collided == true)
                return;
        }

        //ray out to this collider
        RaycastHit checkHit = new RaycastHit();
        // Same 100-unit limit; a collider farther from the camera is never hit.
        bool hitMe = m_Collider.Raycast(raycast, out checkHit, 100f);

        //did the ray collider with the collider on this object?
        if (hitMe == true)
        {
            OnTouch();
        }
    }

    /// <summary>
    /// On touch function
    /// </summary>
    private void OnTouch()
    {
        ZEventSystem.Raise(new CharacterTouchEvent(m_Character));
    }
}
