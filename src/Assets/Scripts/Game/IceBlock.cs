/*
 * Runs a board obstacle that covers a rectangle of grid cells, counts hits on it, then opens and
 * removes itself. BuildAll is the entry point. For each level entry it picks a prefab with
 * GetPrefab, builds it under the puzzle, and calls Setup, which centres the block on its corner
 * cells and claims those cells. While the block is enabled, a board-spot hit inside its range
 * calls Hit, which raises an IceBlockEvent and either plays hit effects or calls BeginDestruction;
 * the win-flow combo playout stage also forces destruction. BeginDestruction releases the cells
 * with fill holds, triggers the open animation and spawns powerup pieces. The object is destroyed,
 * and the holds removed, only when this block's animator reports that the open animation has
 * ended.
 */
#define RELEASE_QA

using leash.core.subsystems;
using Assets.Pets.Scripts;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using leash.core.logging;
using leash.game;

public class IceBlock : MonoBehaviour
{
    private static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "IceBlock");

    public TextMeshProUGUI m_HitsLabel;

    public GameObject m_BlockHitFX;

    public GameObject m_BlockDestroyFX;

    public int hits { get; private set; }
    public bool destroyed { get; private set; }

    public PuzzleLevel.IceBlockData.eIceBlockTypes IceBlockType { get { return m_IceBlockData.m_IceBlock; } }

    [Header( "Norman Vents" )]
    public GameObject m_NormanSpriteContainer; // Needed because the SpriteRenderer could be on a hidden object
    public int m_BlockerWidth;
    public int m_BlockerHeight;
    public float m_FinalScale;

    public string m_VentOpenFlag;
    public Transform m_BirdTarget;
    public Animator m_Animator;
    /// <summary>
    /// Number of powerup pieces BeginDestruction spawns; zero or less spawns none.
    /// </summary>
    public int m_DeathSpawnCount;

    /// <summary>
    /// Trigger hashes are computed once per instance, so setting a trigger needs no string lookup.
    /// </summary>
    private int kHitHash = Animator.StringToHash( "Hit" );
    private int kBirdEnterHash = Animator.StringToHash( "BirdEnter" );
    private int kBirdWithPowerupEnterHash = Animator.StringToHash( "BirdWithPowerupEnter" );

    /// <summary>
    /// Scales the vent sprite to fit m_BlockerWidth by m_BlockerHeight grid spaces. Dividing by the
    /// puzzle scale means Puzzle.get must already exist when the block wakes.
    /// </summary>
    void Awake()
    {
        // scaling norman vent
        FitSpriteToPuzzleGridSpace.PerformScaleFit(
            m_NormanSpriteContainer.GetComponent<SpriteRenderer>(),
            FitSpriteToPuzzleGridSpace.FitMethod.LargestDim,
            m_BlockerWidth,
            m_BlockerHeight,
            m_FinalScale / Puzzle.get.fPuzzleScale
            );
    }

    /// <summary>
    /// Filled in by Setup. crMin and crMax are the block's corner cells, and hit tests, cell
    /// lookups and the spawn position all use them.
    /// </summary>
    PuzzleLevel.IceBlockData m_IceBlockData;
    CRPair crMin, crMax;
    ZEventBank m_EventBank = null;

    void OnEnable()
    {
        // A new bank is made on each enable, and OnDisable removes all of its listeners, so the
        // block reacts to events only while enabled.
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<BoardSpotEvent>( OnBoardSpotEvent ),
            ZEventBank.Listener<MecanimTracker.MecanimStateEvent>( OnMecanimStateEvent ),
            ZEventBank.Listener<leash.game.winflowcontrol.WinFlowControlEvent>( OnWinFlowControlEvent )
            );
    }

    void OnDisable()
    {
        m_EventBank.RemoveAll();
    }

    void OnBoardSpotEvent( BoardSpotEvent e )
    {
        switch( e.action )
        {
            case BoardSpotEvent.eAction.IceBlockHit:
                // Once destruction has begun, further hits are ignored, so hits stop counting and
                // destruction cannot start twice.
                if( !destroyed )
                {
                    if( e.boardSpot.coordinates.InRange( crMin, crMax ) )
                    {
                        Hit();
                    }
                }
                break;
        }
    }

    void OnMecanimStateEvent(MecanimTracker.MecanimStateEvent e)
    {
        if(e.m_StateEvent == MecanimTracker.StateEvents.NormanVentsOpenAnimationEnd)
        {
            // Every vent receives this event, and the animator check makes sure only the vent
            // whose own animation ended is destroyed.
            if(e.CallingAnimator == m_Animator)
            {
                // normanvent should be fully open now and can be destroyed...
                this.PlayDestroyFX();
                this.DestroyBlock();
            }
        }
    }

    void OnWinFlowControlEvent( leash.game.winflowcontrol.WinFlowControlEvent e )
    {
        // At the combo playout stage, any surviving block is opened whatever its remaining hit
        // count.
        if( e.ControlStageType == leash.game.winflowcontrol.WinFlowControlStage.ExistingCombosPlayOut )
        {
            if( !destroyed )
                BeginDestruction();
        }
    }

    private void DestroyBlock()
    {
        // The fill holds added by SetBoardCells(null) stay in place for the whole open animation
        // and are released just before the object goes.
        RemoveFillHolds();
        ZDestroy.Destroy( gameObject );
    }

    private void PlayFriendHitAnimation()
    {
        if ( m_Animator != null )
        {
            m_Animator.SetTrigger(kHitHash);
        }
    }

    public void PlayBirdEnterAnimation()
    {
        if(m_Animator != null)
        {
            m_Animator.SetTrigger(kBirdEnterHash);
        }

        SendEvent( IceBlockEvent.eActions.birdEnter );
    }

    public void PlayBirdWithPowerupEnterAnimation()
    {
        if(m_Animator != null)
        {
            m_Animator.SetTrigger(kBirdWithPowerupEnterHash);
        }

        SendEvent( IceBlockEvent.eActions.birdWithPowerupEnter );
    }

    void PlayHitFX()
    {
        if ( m_BlockHitFX != null )
        {
            Prefabber.Build( m_BlockHitFX, transform );
        }
    }

    void PlayDestroyFX()
    {
        if (m_BlockDestroyFX != null)
        {
            Prefabber.Build(m_BlockDestroyFX, transform);
        }
    }

    void Hit()
    {
        SendEvent( IceBlockEvent.eActions.hit );
        
        // Hits is pre-incremented before the compare. With m_HitsRequired 3, hits 1 and 2 play the
        // damage effects and the third hit begins destruction. A required count of 0 or less
        // destroys the block on the first hit.
        if ( ++hits >= m_IceBlockData.m_HitsRequired )
        {
            BeginDestruction();
        }
        else
        {
            // Only the damage sound depends on the type; bird distractors also get no removal
            // sound in BeginDestruction.
            if(IceBlockType == PuzzleLevel.IceBlockData.eIceBlockTypes.BirdDistractor)
            {
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_birdhouse_hit");
            }
            else
            {
                SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX( "sfx_wall_vent_damage" );
            }

            PlayHitFX();
            PlayFriendHitAnimation();
        }

        // This runs on both branches; on the destroying hit the remaining count reaches 0, so the
        // label is hidden.
        UpdateProgress();
    }

    void BeginDestruction()
    {
        // Set first, so the hit and win-flow handlers ignore any trigger that arrives afterwards.
        destroyed = true;

        SendEvent( IceBlockEvent.eActions.destroyed );

        // The end of this animation is what later destroys the object, through
        // OnMecanimStateEvent.
        m_Animator.SetTrigger(m_VentOpenFlag);

        // Passing null detaches the block from each covered cell and adds a fill hold to each one.
        SetBoardCells( null );

        if(IceBlockType != PuzzleLevel.IceBlockData.eIceBlockTypes.BirdDistractor)
        {
            SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX( "sfx_wall_vent_remove" );
        }

        PlayDestroyFX();

        // spawn powerup bird!
        MatchThree.EMatchType matchType = MatchThree.EMatchType.Match_Square;
        // Each spawn creates a square-match powerup for a random piece type, off the board at
        // crMin, and sends it flying. A spawn is skipped when no powerup prefab is returned.
        for(int i = 0; i < m_DeathSpawnCount; i++)
        {
            // The integer Range excludes its upper bound, so the piece type is one of the enum
            // values 0 to 4.
            PuzzlePiece.eMatchingPieceType piece = (PuzzlePiece.eMatchingPieceType)UnityEngine.Random.Range(0, 5);
            CommonLevelSetRes.ePrefabTypes prefabType = CommonLevelSetRes.ePrefabTypes.Invalid;

            PuzzlePiece pp = Puzzle.get.GetPowerupPrefab(matchType, piece, out prefabType);
            if(pp != null)
            {
                PuzzlePiece newPiece = Puzzle.get.MakePieceOffBoard(pp.prefab, crMin);
                newPiece.AssignPrefab(pp.prefab);
                PieceAITargeter p = newPiece.gameObject.GetComponent<PieceAITargeter>();
                p.SetupForPieceType(piece);
                GameObject g = Puzzle.get.GetPowerupMod(matchType);
                newPiece.AttachSpecialPiece(g);
                PieceAITargeter pait = newPiece.GetComponent<PieceAITargeter>();
                // The target is the block's local position plus the bird target's local offset,
                // both relative to their parents.
                pait.StartFlyOffscreen(transform.localPosition + m_BirdTarget.localPosition);
            }
        }
    }

    void UpdateProgress()
    {
        // With 3 hits required and 1 hit taken, the label shows "2". At 3 or more hits it is
        // hidden, and nothing here shows it again.
        int hitsRemaining = m_IceBlockData.m_HitsRequired - hits;
        if ( hitsRemaining <= 0 )
        {
            m_HitsLabel.gameObject.SetActive( false );
        }
        else
        {
            m_HitsLabel.text = hitsRemaining.ToString();
        }
    }

    /// <summary>
    /// Setup passes this block to claim the cells; BeginDestruction passes null to release them and
    /// add fill holds. If no puzzle exists, nothing changes.
    /// </summary>
    void SetBoardCells( IceBlock block )
    {
        if ( Puzzle.get != null )
        {
            List<BoardCell> boardCells = Puzzle.get.GetBoardCells( crMin, crMax );
            foreach ( BoardCell boardCell in boardCells )
            {
                boardCell.SetIceBlock( block );
                if ( block == null )
                {
                    boardCell.AddFillHold();
                }
            }
        }
    }

    void RemoveFillHolds()
    {
        // Removes one fill hold per cell in the same rectangle, matching the holds added when the
        // block was released.
        List<BoardCell> boardCells = Puzzle.get.GetBoardCells( crMin, crMax );
        foreach ( BoardCell boardCell in boardCells )
        {
            boardCell.RemoveFillHold();
        }
    }

    private void Setup( PuzzleLevel.IceBlockData ibd )
    {
        m_IceBlockData = ibd;
        Puzzle puzzle = Puzzle.get;

        crMin = new CRPair( ibd.m_TopLeft );
        crMax = new CRPair( ibd.m_BottomRight );
        CRPair size = crMax - crMin;
        // The corner difference must be positive in both row and column.
        s_Log.Assert( size.row > 0 && size.col > 0, "Setup", "Ice Block Size Failure: " + ibd.m_TopLeft + "," + ibd.m_BottomRight );

        Vector3 v3Min = puzzle.CalcPos( crMin );
        Vector3 v3Max = puzzle.CalcPos( crMax );
        // The block is placed halfway between the world positions of its two corner cells.
        Vector3 v3Final = Vector3.Lerp( v3Min, v3Max, 0.5f );
        transform.localPosition = v3Final;

        Vector3 v3Scale = (Vector3.forward + (Vector3)(size + CRPair.m_Relatives[ 3 ]).asVector );
        v3Scale.x = v3Scale.y;

        // Claims the covered cells, then shows the initial remaining-hit count.
        SetBoardCells( this );
        UpdateProgress();
    }

    private void SendEvent( IceBlockEvent.eActions action )
    {
        ZEventSystem.Raise( new IceBlockEvent( this, action ) );
    }

    /// <summary>
    /// A null or empty list builds nothing. Entries of type None, or whose prefab resolves to
    /// Invalid, are skipped. GetPrefab may rewrite an entry's type before Setup stores that entry.
    /// </summary>
    public static void BuildAll( List<PuzzleLevel.IceBlockData> ibds )
    {
        if ( ibds == null || ibds.Count == 0 )
            return;

        foreach ( PuzzleLevel.IceBlockData ibd in ibds )
        {
            if ( ibd.m_IceBlock == PuzzleLevel.IceBlockData.eIceBlockTypes.None )
                continue;
            CommonLevelSetRes.ePrefabTypes ept = GetPrefab( ibd );
            if ( ept == CommonLevelSetRes.ePrefabTypes.Invalid )
                continue;
            GameObject go = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().levelSetPrefabs.getPrefab( ept );
            GameObject instance = Prefabber.Build( go, Puzzle.get.transform );
            s_Log.Assert( instance != null, "BuildAll", "Ice Block not built: " + ept );
            IceBlock ib = instance.GetComponent<IceBlock>();
            s_Log.Assert( ib != null, "BuildAll", "IceBlock component required!" );
            ib.Setup( ibd );
        }
    }

    /// <summary>
    /// Bird distractors map straight to their prefab. For vents, the corner difference must have
    /// row 2 and column 1 or 2. For example, row 2 and column 1 gives IceBlock1 and also overwrites
    /// the data's type to IceBlock1; any other size asserts and returns Invalid.
    /// </summary>
    public static CommonLevelSetRes.ePrefabTypes GetPrefab( PuzzleLevel.IceBlockData data )
    {
        if ( data.m_IceBlock == PuzzleLevel.IceBlockData.eIceBlockTypes.BirdDistractor )
        {
            return CommonLevelSetRes.ePrefabTypes.BirdDistractor;
        }

        CRPair min = new CRPair( data.m_TopLeft );
        CRPair max = new CRPair( data.m_BottomRight );
        CRPair size = max - min;
        
        // Set Norman Vent Width
        if ( size.row != 2 )
        {
            s_Log.Assert( false, "GetPrefab", "Invalid Height for Norman Vent: " + data.m_TopLeft + ", " + data.m_BottomRight );
            return CommonLevelSetRes.ePrefabTypes.Invalid;
        }

        switch ( size.col )
        {
            case 1:
                data.m_IceBlock = PuzzleLevel.IceBlockData.eIceBlockTypes.IceBlock1;
                return CommonLevelSetRes.ePrefabTypes.IceBlock1;
            case 2:
                data.m_IceBlock = PuzzleLevel.IceBlockData.eIceBlockTypes.IceBlock2;
                return CommonLevelSetRes.ePrefabTypes.IceBlock2;
            default:
                s_Log.Assert( false, "GetPrefab", "Invalid Width for Norman Vent: " + data.m_TopLeft + ", " + data.m_BottomRight );
                return CommonLevelSetRes.ePrefabTypes.Invalid;
        }
    }
    
}
