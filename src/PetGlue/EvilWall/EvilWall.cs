/*
 * Runs one wall on a board spot: counts its remaining hits, drives the Animator's Strong flag from
 * that count, spawns VFX prefabs and announces created, hit and destroyed events through
 * ZEventSystem. OnEnable caches the Animator, and SetupEvilWall must run after it because
 * SetupEvilWall sets the Strong flag at once. When hits reach zero, the wall plays KnockOut and
 * puts a fill hold on its cell. The hold is released and the GameObject destroyed only when a
 * SquirrelKnockout Mecanim event from this wall's own Animator arrives.
 */
using Assets.Pets.Scripts;
using leash.core.subsystems;
using UnityEngine;
using leash.core.behaviour;
using leash.core.logging;

/// <summary>
/// this class processes a squirrel wall sitting on a board spot: its remaining hits, animation states and effects.
/// </summary> 
public class EvilWall : BaseBehaviour 
{
	public enum Type { Normal, Mega, Count };
	public Type m_EvilWallType;

	public SpriteRenderer m_SpriteRenderer;

	public GameObject m_DestroyVFX;
	public GameObject m_GrowVFX;
	public GameObject m_TakeHitVFX;

	public float m_DestroyDelay;

    public int RemainingHits { get; private set; }

    public class CreatedEvent : ZGameEvent
    {
        public CreatedEvent(EvilWall pEvilWall)
        { m_pEvilWall = pEvilWall; }
        public EvilWall m_pEvilWall { get; private set; }
    }

    public class HitEvent : ZGameEvent
    {
        public HitEvent(EvilWall pEvilWall)
        { m_pEvilWall = pEvilWall; }
        public EvilWall m_pEvilWall { get; private set; }
    }

    public class DestroyedEvent : ZGameEvent
    {
        public DestroyedEvent(EvilWall pEvilWall)
        { m_pEvilWall = pEvilWall; }
        public EvilWall m_pEvilWall { get; private set; }
    }

    BoardSpot                   m_BoardSpot;
    Animator                    m_Animator;
    ZEventBank                  m_EventBank;

    // ---------------------------------------------
    // PUBLIC FUNCTIONS
    // ---------------------------------------------

    public enum StateTypes
	{
		Strong = 0,
		ShakeBum,
		Left,
		Right,
		Up,
		Down,

		KnockOut
	};

	EvilWall() : base( LogGroups.Game, MakeName<EvilWall>() )
	{}

	public void SetupEvilWall(BoardSpot boardSpot, PuzzleLevelGameRes.EvilWallInfo info)
	{
		//set the board spot
		m_BoardSpot = boardSpot;
        // The type is assigned before CreatedEvent is raised because the manager's creation
        // handler reads m_EvilWallType.
        m_EvilWallType = info.m_Type;

        ZEventSystem.Raise(new CreatedEvent(this));

        // Hit count comes from the enum order: Normal (0) needs 1 hit and Mega (1) needs 2.
        RemainingHits = ((int)m_EvilWallType + 1);

        SetAnimatorStatesBaseOnDamageTaken();

        m_EventBank = new ZEventBank();
        m_EventBank.Add(ZEventBank.Listener<MecanimTracker.MecanimStateEvent>(OnMecanimStateEvent));
        
    }

    
	public void IncreaseLevel()
	{
		// Two hits is the cap. For example, a wall at 1 hit goes to 2 and Strong turns on, while a
		// wall already at 2 only logs a warning.
		if ( RemainingHits < 2 )
		{
            RemainingHits += 1;
            SetAnimatorStatesBaseOnDamageTaken();
		}
		else
		{
            Log.Warning("IncreaseLevel", "Cannot increase EvilWall level, wall is already at max level." );
		}
	}

	//returns if this hit destroyed it
	public bool TakeHit(int numHits)
	{
        // A hit larger than what remains drives the count below zero, which still counts as
        // destroyed.
        RemainingHits -= numHits;

        bool destroyed = (RemainingHits <= 0);

        // HitEvent is raised on every hit, before DestroyedEvent on the destroying hit, so
        // listeners see a hit followed by a destroy.
        ZEventSystem.Raise(new HitEvent(this));

        if (destroyed)
           PrepEvilWallForDestroy();
        else
            PlayTakeDamageEffect();

        SetAnimatorStatesBaseOnDamageTaken();

		return destroyed;
	}
    
	public BoardSpot GetBoardSpot()
	{
		return m_BoardSpot;
	}

	public int GetRequiredHits()
    {
        return RemainingHits;
    }

	public void SetState(StateTypes type)
	{
		// The trigger is looked up by the enum name, so the Animator must have parameters named
		// exactly like the StateTypes values.
		m_Animator.SetTrigger(type.ToString());
	}

	public void PlayGrowEffect()
	{
		Prefabber.Build(m_GrowVFX, m_BoardSpot.transform, false);
	}

	// ---------------------------------------------
	// PRIVATE
	// ---------------------------------------------

	void OnEnable()
	{
		m_Animator = GetComponentInChildren<Animator>();
	}

	void SetBool(StateTypes type, bool set)
	{
		m_Animator.SetBool(type.ToString(), set);
	}

	void PrepEvilWallForDestroy()
	{
        Prefabber.Build(m_DestroyVFX, m_BoardSpot.transform, false);

        SetState(StateTypes.KnockOut);

		SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX( "sfx_squirrel_remove", SFXFlags.None );
		
		ZEventSystem.Raise( new DestroyedEvent( this ) );

        // The cell's fill stays held while the knockout animation plays; DestroyEvilWall releases
        // it.
        m_BoardSpot.boardCell.AddFillHold();
	}

	void PlayTakeDamageEffect()
	{
		Prefabber.Build( m_TakeHitVFX, m_BoardSpot.transform, false );
	}

	void SetAnimatorStatesBaseOnDamageTaken()
	{
        // Strong is true only while more than one hit remains, for example a Mega wall at 2 hits;
        // it is false at 1 or below.
        SetBool(StateTypes.Strong, (RemainingHits > 1));
	}

	void OnMecanimStateEvent( MecanimTracker.MecanimStateEvent e )
	{
		// Every wall receives the same global Mecanim events, so the Animator comparison keeps one
		// wall's knockout from destroying another.
		if ( e.m_StateEvent == MecanimTracker.StateEvents.SquirrelKnockout && e.CallingAnimator == m_Animator )
		{
			DestroyEvilWall();
		}
	}

	void DestroyEvilWall()
	{
        // The listener is removed before the object is destroyed, so a destroyed wall no longer
        // receives Mecanim events.
        m_EventBank.RemoveAll();
        m_EventBank = null;

        m_BoardSpot.boardCell.RemoveFillHold();

		Destroy( gameObject );
	}
}
