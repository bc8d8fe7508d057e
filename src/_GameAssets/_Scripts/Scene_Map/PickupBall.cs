using UnityEngine;

using Assets.Pets.Scripts;

using com.ea.pets.model;

using leash.core.subsystems;

using collectibles;
using collectibles.tomcat;

/// <summary>
/// Reward on the map that is collected by tapping it
/// </summary>
public class PickupBall : MonoBehaviour
{
    /// <summary>
    /// Visible sprite
    /// </summary>
    public SpriteRenderer m_Sprite;

    /// <summary>
    /// Used to determine if prop is clicked
    /// </summary>
    public Collider m_Collider;

    public GameObject m_ArrowPrefab;

    public Transform m_TutorialLocator;
    
    /// <summary>
    /// Set of sprites for various reward types
    /// </summary>
    [Header("Sprites")]
    public TypeSpritePair[] m_GiftSprites;

    /// <summary>
    /// Show where to click
    /// </summary>
    GameObject m_ArrowInstance = null;

    ZEventBank m_EventBank;

    /// <summary>
    /// Called to set correct sprite
    /// </summary>
    public void SetTextureFromGiftType(zFriendFlixUser.GiftTypes type)
    {
        if (m_GiftSprites == null)
            return;

        for (int i = 0; i < m_GiftSprites.Length; ++i)
        {
            // The first matching pair wins. With no match, or no array, the sprite is left as it
            // was.
            if (m_GiftSprites[i].m_Type == type)
            {
                m_Sprite.sprite = m_GiftSprites[i].m_Sprite;
                break;
            }
        }
    }

    private void Start()
    {
        //Instantiate the tutorial finger to tell the player where to tap
        if(m_ArrowPrefab != null)
        {
            // The finger shows while either tutorial flag is unset. Start runs only once, so after
            // OnDisable destroys the finger it is not rebuilt on re-enable.
            if (!zCurrentUser.instance.getBool("HasSeenFetchFTUE", false, UserDataStore.LocalAndServer) || !zCurrentUser.instance.getBool("HasSeenRubberBandFTUE", false, UserDataStore.LocalAndServer))
            {
                m_ArrowInstance = Prefabber.Build(m_ArrowPrefab, m_TutorialLocator, false);
                m_ArrowInstance.transform.Rotate(0, 90, 0);
            }
        } 
    }

    private void OnEnable()
    {
        // This replaces the previous bank, which OnDisable has already emptied.
        m_EventBank = new ZEventBank
        (
            ZEventBank.Listener<InputGestureEvent>(OnInputGestureEvent)
        );

        //Start Audio
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_map_bonus_waiting", SFXFlags.None);
    }

    void OnInputGestureEvent(InputGestureEvent e)
    {
        // The gesture's start point is used, so a drag that begins on the ball still counts.
        Ray ray = SagaMap.Get.Camera.ScreenPointToRay(e.start);

        RaycastHit raycastHit = new RaycastHit();

        // Only this ball's collider is tested, up to 100 units. A tap elsewhere does nothing, but
        // every gesture that starts on the ball raises another completion.
        bool hit = m_Collider.Raycast(ray, out raycastHit, 100.0f);

        if (hit)
        {
            //Complete the reward
            ZEventSystem.Raise(new RewardCompletedEvent());

            //Play SFX
            SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_map_bonus_collect", SFXFlags.None);
        }
    }

    private void OnDisable()
    {
        // Listeners are removed on every disable because OnEnable builds a fresh bank each time. A
        // stale listener would keep completing the reward while the ball is hidden.
        m_EventBank.RemoveAll();

        //Remove tutorial finger
        if (m_ArrowInstance != null)
        {
            Destroy(m_ArrowInstance);
            m_ArrowInstance = null;
        }

        //Stop Audio
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().StopSFX("sfx_map_bonus_waiting", 0f);
    }

    /// <summary>
    /// Links sprite to type
    /// </summary>
    [System.Serializable]
    public class TypeSpritePair
    {
        public zFriendFlixUser.GiftTypes m_Type;
        public Sprite m_Sprite;
    }
}

#region Events
/// <summary>
/// Disables input collection
/// </summary>
public class DisableInputEvent : ZGameEvent { }

/// <summary>
/// Enables input collection
/// </summary>
public class EnableInputEvent : ZGameEvent { }

/// <summary>
/// Indicates the user has switched to "Fetch The Ball" mode
/// </summary>
public class BeginFetchModeEvent : ZGameEvent { }

/// <summary>
/// Indicates the currently collected reward is done
/// </summary>
public class RewardCompletedEvent : ZGameEvent { }

/// <summary>
/// Indicates the active fetch expired
/// </summary>
public class FetchExpiredEvent : ZGameEvent { }

/// <summary>
/// Indicates the user has thrown the fetch ball
/// </summary>
public class FetchBallThrownEvent : ZGameEvent { }

/// <summary>
/// Indicates the user has switched to "RubberBand" mode
/// </summary>
public class BeginRubberBandModeEvent : ZGameEvent { }

/// <summary>
/// Indicates the user is done with "RubberBand" mode
/// </summary>
public class EndRubberBandModeEvent : ZGameEvent { }
#endregion
