using UnityEngine;
using UnityEngine.UI;
using static zFriendFlixUser;
using leash.game;
using leash.game.ui;
using leash.core.localization.ui;
using leash.game.state;
using leash.core.subsystems;
using Assets.Pets.Scripts;

/// <summary>
/// Reward icon that flies from a start transform to a HUD destination, raises IncrementDisplayEvent
/// on arrival, then destroys itself.
/// </summary>
public class UIDoober : MonoBehaviour 
{
	public GameObject m_LaunchVFX;
	public GameObject m_ArrivedVFX;
	public GameObject m_ArrivedVFXClusterPuzzle;
	public GameObject m_ArrivedVFXClusterMap;

	public float m_CenterDisappearTime = 0;
	public float m_ArrivedDisappearTime = 0;

	public Image m_Icon;
	public TMPro_LocalizedLabel m_QuantityLabel;
	public GameObject m_Glow;
	
	DooberBehavior m_Behavior;
	GiftTypes m_Type;
	int m_Amount;
	ZEventBank m_EventBank;
	ZGameEvent m_FinishedEvent;
	
	Transform m_Destination;
	bool m_OnScreen = false;
	
	// ==================================================================
	
	void OnEnable()
	{
		// The listener gets completion events for every animated prop, so
		// OnAnimateToTargetComplete filters by gameObject. The bank is removed in OnDisable.
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<AnimateToTargetCompleteEvent>(OnAnimateToTargetComplete)
			);
	}
	
	// ------------------------------------------------------------------
	
	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}
	
	// ------------------------------------------------------------------
	
	public void Setup(GiftTypes type, int amount)
    {
		m_Type = type;
		m_Amount = amount;
		// Destination is cleared, so Launch looks up a HUD target unless SetStartAndEndTransforms
		// is called after Setup.
		m_Destination = null;
		
		IUIGlobal uiGlobal = leash.core.subsystems.SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
		m_Icon.sprite = uiGlobal.GiftResource.GetDisplaySprite(GiftDisplayRes.Context.HiddenReveal, type);
		
		//  We turn off quantity; Launch turns it back on where needed.
		if(m_QuantityLabel != null)
		{
			m_QuantityLabel.gameObject.SetActive(false);
		}
	}
	
	// ------------------------------------------------------------------
	
	public void SetStartAndEndTransforms(Transform start, Transform end)
	{
		// worldPositionStays is false, so the doober keeps its local offsets relative to start.
		transform.SetParent(start, false);
		m_Destination = end;
		m_OnScreen = true;
	}
	
	// ------------------------------------------------------------------
	
	public void SetFinishedEvent(ZGameEvent finishedEvent)
	{
		m_FinishedEvent = finishedEvent;
	}
	
	// ------------------------------------------------------------------
	
	public void Launch(DooberBehavior behavior = DooberBehavior.Single)
	{
		m_Behavior = behavior;
		
		if(m_Behavior == DooberBehavior.Single)
		{
			//  This is where we update the count.
			//  Looks at the game state rather than MapHUD, because of timing problems.
			if(leash.core.subsystems.SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().gameState == eStates.OrangeThroneMap)
			{
				if(m_QuantityLabel != null)
				{
					m_QuantityLabel.gameObject.SetActive(true);
					// For an amount of 5 this shows "+5". Only Single doobers on OrangeThroneMap
					// show a count.
					m_QuantityLabel.text = string.Format("+{0}", m_Amount);
				}
			}
		}
		
		//  Block input while we do stuff.
		Singleton<UIPopupManager>.Instance.RegisterBlockingUIObject(this.gameObject);
				
		//  Turn on the launch fx.
		if(m_Behavior == DooberBehavior.Single)
		{
			UIGlobal.setActiveSafe(m_Glow, true);
			UIGlobal.setActiveSafe(m_LaunchVFX, true);
		}
		
		Transform start = transform;
		DooberTarget dooberTarget = null;
		AnimateToTargetEvent.eAnimType animType = AnimateToTargetEvent.eAnimType.DooberToMapHUD;
		// An explicit destination counts as on screen. A looked-up target overrides this with its
		// own OnScreen.
		m_OnScreen = true;
		
		//Find the correct target
		if(m_Destination == null)
		{
			// MapHud wins over UIGameHUD. If neither exists or no target is returned, the
			// destination stays null.
			if(MapHud.Get != null)
                dooberTarget = MapHud.Get.GetDooberTarget(m_Type);
			else if(UIGameHUD.get != null)
					dooberTarget = UIGameHUD.get.GetDooberTarget(m_Type);

			if(dooberTarget != null)
			{
				m_Destination = dooberTarget.Destination;
				m_OnScreen = dooberTarget.OnScreen;
			}
		}
		
		// Without a destination no animation runs and no completion event arrives. The increment
		// and finished events are then never raised, and the doober is removed after
		// m_CenterDisappearTime of real time.
		if(m_Destination != null)
		{
			IUIGlobal uiGlobal = leash.core.subsystems.SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();



			//  Play the sound and send the doober on its way.
			if(m_Behavior == DooberBehavior.Single)
			{
				if(m_Type != GiftTypes.InfiniteLives)
				{
					leash.core.subsystems.SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_map_reward_doober", SFXFlags.None);
				}
				else
				{
					leash.core.subsystems.SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_map_infinite_lives_doober", SFXFlags.None);
				}
			}

			// Cluster doobers use the OT_doober animation and their own sound. The Single sounds
			// above do not play for them.
			if(m_Behavior == DooberBehavior.Cluster)
            {
                animType = AnimateToTargetEvent.eAnimType.OT_doober;
                leash.core.subsystems.SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_orange_throne_doober", SFXFlags.None);
            }

            ZEventSystem.Raise(new AnimateToTargetEvent(
                this.gameObject,
                start,
                m_Destination,
                uiGlobal.HUDCanvas.transform,
                animType,
                false,
                true,
                false
                ));
		}
		else
		{
			//Destroy this after it has been displayed for the specified amount of time.
			ZDestroy.Destroy(gameObject, m_CenterDisappearTime, ZDestroy.Flags.RealTimeDelay);
		}
	}
	
	

	// ------------------------------------------------------------------

	void OnAnimateToTargetComplete(AnimateToTargetCompleteEvent e)
	{
		// Completion events are broadcast for all props, so only our own arrival counts.
		if(e.prop == gameObject)
		{
			//  Increment the displayed amount.
			ZEventSystem.Raise(new IncrementDisplayEvent(m_Type, m_Amount));
	
			// Raised after the increment event, and only for doobers that reached a destination.
			if(m_FinishedEvent != null)
			{
				ZEventSystem.Raise(m_FinishedEvent);
			}
			
			// Off-screen targets skip the arrival effects and are destroyed at once.
			if(m_OnScreen)
			{
				//  Turn on the arrival effect.
				if(m_Behavior == DooberBehavior.Cluster)
				{
					// The cluster arrival effect depends on the current state: puzzle gets one
					// prefab, every other state gets the map one.
					if(SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().gameState == eStates.puzzle)
					{
						Prefabber.Build(m_ArrivedVFXClusterPuzzle, m_Destination, true);
					}
					else
					{
						Prefabber.Build(m_ArrivedVFXClusterMap, m_Destination, true);
					}
					
					//  No delay on the destruction here.
					ZDestroy.Destroy(gameObject, 0, ZDestroy.Flags.Default);
				}
				else
				{
						
					//  Play the VFX one more time.
					UIGlobal.setActiveSafe(m_ArrivedVFX, true);
				
                    //Destroy this after it has been displayed for the specified amount of time.
                    ZDestroy.Destroy(gameObject, m_ArrivedDisappearTime, ZDestroy.Flags.Default);
                }
			}
			else
            {
                //Destroy this after it has been displayed for the specified amount of time.
                ZDestroy.Destroy(gameObject, 0, ZDestroy.Flags.Default);
            }

            
		}
	}
}
