/*
 * Turns a drag that starts on this object's collider into petting events for m_Character. A press
 * inside the collider selects it and raises start. Each vertical reversal inside counts one
 * stroke, and every m_NumberOfPetsBeforeTrigger strokes raise a pet event and reset the count.
 * Staying outside longer than m_HitBoxOutTimeAllowed raises fail and ignores further moves until
 * release. Release counts one last stroke, raises stop and deselects.
 */
using UnityEngine;
using leash.core.subsystems;
using leash.game.ui;

/// <summary>
/// Character listeners will listen for a petting gesture on a collider.
/// They raise the character pet start, pet, fail and stop events.
/// </summary>
public class Character_Pet_Listener : MonoBehaviour
{
	public float m_HitBoxOutTimeAllowed;
	public int m_NumberOfPetsBeforeTrigger = 2;
	private Collider m_Collider;
	public string m_Character;
	private bool isSelected, hasFailed;

	private ZEventBank m_EventBank;
	private float m_FirstPetY;
	/// <summary>
	/// -1 while the pointer is inside the collider, otherwise the time it left.
	/// </summary>
	private float m_LeftHitBoxTime = -1;
	private int currentDirection;
	private int currentPets;

	void Start(){
		m_Collider = GetComponent<Collider>();
	}

	void OnEnable ()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<InputStartEvent>(OnInputStartEvent),
			ZEventBank.Listener<InputStopEvent>(OnInputStopEvent),
			ZEventBank.Listener<InputMoveEvent>(OnInputMoveEvent)
			);
	}
	
	void OnDisable ()
	{
		m_EventBank.RemoveAll();
	}

	void OnInputMoveEvent(InputMoveEvent e){
		if(!isSelected || hasFailed){
			return;
		}
		if(InHitBox(e.posTime.m_vPos)){
			m_LeftHitBoxTime = -1;
			// The reference Y moves only on a reversal, so a stroke counts when the pointer
			// crosses back past the last turning point. With a trigger of 2, moving down, up, then
			// down raises one pet event.
			int dir = (int) Mathf.Sign(m_FirstPetY - e.posTime.m_vPos.y);
			if(dir != 0 && dir != currentDirection)
			{
				if(currentDirection != 0){
					currentPets++;
				}
				currentDirection = dir;
				m_FirstPetY = e.posTime.m_vPos.y;
				DirectionChanged();
			}
		}
		//if hit box is left we should hold off for time is specifed before failing the pet
		else{
			if(m_LeftHitBoxTime < 0){
				m_LeftHitBoxTime = Time.time;
			}
			else if (Time.time - m_LeftHitBoxTime > m_HitBoxOutTimeAllowed) {
				ZEventSystem.Raise(new CharacterPetEventFail(m_Character));
				currentPets = 0;
				hasFailed = true;
			}
		}
	}

	private bool InHitBox(Vector2 screenPosition){
		if(m_Collider != null){
			// Casts a ray from the main camera through the screen point against this collider
			// only, up to 100 units.
			Ray ray = Camera.main.ScreenPointToRay(screenPosition);
			RaycastHit hit = new RaycastHit();
			return m_Collider.Raycast(ray, out hit, 100f);
		}
		return false;
	}
	void DirectionChanged(){
		if (currentPets >= m_NumberOfPetsBeforeTrigger) {
			ZEventSystem.Raise(new CharacterPetEvent(m_Character));
			currentPets = 0;
		}
	}

	void OnInputStopEvent(InputStopEvent e)
	{
		hasFailed = false;
		if(!isSelected) {return;}
		currentPets++;
		DirectionChanged();
		ZEventSystem.Raise(new CharacterPetEventStop(m_Character));
		isSelected = false;
	}

	void OnInputStartEvent (InputStartEvent e)
	{
		if(m_Collider == null || e == null){return;}
		if (Singleton<UIPopupManager>.Instance.IsAnyDialogQueuedOrShowing())
		{//popup is handling input
			return;
		}
		IUIGlobal pUIGlobal = SubsystemContainerSingleton<GameSystems>.Get<IUIGlobal>();
		if(pUIGlobal.isModalDialogActive()){
			return;
		}
		if(InHitBox(e.start)){
			m_FirstPetY = e.start.y;
			m_LeftHitBoxTime = -1;
			currentPets = 0;
			isSelected = true;
			hasFailed = false;
			ZEventSystem.Raise(new CharacterPetEventStart(m_Character));
		}
	}
}
