/*
 * Manages the climber powerup piece, which announces itself through events when enabled and
 * disabled and takes its sprite and FX tint from its matching type. Update fires an idle animation
 * trigger on a timer unless a climb is in progress. crAttemptClimb scans upward for the first
 * on-board spot, and a climb has three outcomes. If the scan runs off the board or into a
 * scroll-clipped spot, the piece dies. If a moveable spot holds a piece, the two swap. If a
 * moveable spot is empty, the climber glides into it.
 */
using leash.core.subsystems;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Pets.Scripts;

/// <summary>
/// Piece behavior for Climber powerup piece.
/// </summary>
public class PieceClimber : MonoBehaviour {
    /// <summary>
    /// Raised from OnEnable with this climber; DestroyedEvent is the matching event raised from
    /// OnDisable.
    /// </summary>
    public class CreatedEvent : ZGameEvent {
        public CreatedEvent(PieceClimber pClimber) {
            m_pClimber = pClimber;
        }

        public PieceClimber m_pClimber { get; private set; }
    }

    public class DestroyedEvent : ZGameEvent {
        public DestroyedEvent(PieceClimber pClimber) {
            m_pClimber = pClimber;
        }

        public PieceClimber m_pClimber { get; private set; }
    }

    public SpriteRenderer m_SpriteRenderer;
    public float m_SwapDelayTime;
    public float m_SwapDuration;
    public float m_ClimberPieceRotation;
    public float m_SwappingPieceRotation;

    public string m_ToClimbFlag;
    public string m_ToIdleFlag;
    /// <summary>
    /// Seconds between idle triggers, compared in Update against m_TimeSinceLastIdle.
    /// </summary>
    public float m_IdleAnimationFrequency;
    public bool m_ShakeBeforeWait;

    public PuzzlePiece m_pPuzzlePiece { get; private set; }

    Animator m_ClimberAnimator;
    /// <summary>
    /// True while crAttemptClimb is moving or removing the piece, so Update fires no idle trigger
    /// mid-climb.
    /// </summary>
    bool m_ShouldBlockIdle;

    float m_TimeSinceLastIdle;
    void OnEnable() {
        ZEventSystem.Raise(new CreatedEvent(this));

        m_ClimberAnimator = gameObject.GetComponent<Animator>();
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_music_note_spawn");
        m_TimeSinceLastIdle = 0.0f;
    }


    void OnDisable() {
        ZEventSystem.Raise(new DestroyedEvent(this));

        m_ClimberAnimator = null;
    }

    /// <summary>
    /// Sets the climber piece type.
    /// </summary>
    /// <param name="eAlignment">E alignment.</param>
    public void SetupForPieceType( PuzzlePiece.eMatchingPieceType eAlignment ) {
        // A type of none is replaced by a random type on the board. Each list lookup is
        // range-checked on its own and skipped if out of range, but m_MatchingPieceType is still
        // set.
        m_pPuzzlePiece = gameObject.GetComponent<PuzzlePiece>();

        // Random if not specified.
        eAlignment = ( eAlignment != PuzzlePiece.eMatchingPieceType.none )
                     ? eAlignment
                     : Puzzle.get.GetRandomPieceTypeOnBoard( PuzzlePiece.eMatchingPieceType.none );

        int nAlignment = (int)eAlignment;
        if ( nAlignment >= 0
             && nAlignment < Puzzle.get.puzzleLevelGameRes.m_AlarmClockSprites.Count
             && m_SpriteRenderer != null ) {
            m_SpriteRenderer.sprite = Puzzle.get.puzzleLevelGameRes.m_AlarmClockSprites[ nAlignment ];
        }

        if ( nAlignment >= 0
                && nAlignment < Puzzle.get.puzzleLevelGameRes.m_TempColorChangerTints.Count
                && m_pPuzzlePiece != null ) {
            m_pPuzzlePiece.m_FXColor2 = Puzzle.get.puzzleLevelGameRes.m_TempColorChangerTints[ nAlignment ];
        }

        // change the piece type to match
        if ( m_pPuzzlePiece != null ) {
            m_pPuzzlePiece.m_MatchingPieceType = eAlignment;
        }
    }

    private void Update() {
        m_TimeSinceLastIdle += Time.deltaTime;

        // Example: with a frequency of 3, the trigger fires on the first frame the accumulated
        // time reaches 3.0. The timer is then zeroed, and crAttemptClimb also zeroes it when a
        // climb ends.
        bool shouldPickAnIdle = m_TimeSinceLastIdle >= m_IdleAnimationFrequency && m_ShouldBlockIdle == false;
        if ( shouldPickAnIdle ) {
            m_TimeSinceLastIdle = 0.0f;
            // Run the clock.
            m_ClimberAnimator.SetTrigger(m_ToIdleFlag);
        }
    }

    /// <summary>
    /// Attempts the climb.
    /// </summary>
    public IEnumerator crAttemptClimb() {
        // The coroutine exits without touching the idle flags when the piece has no spot or is not
        // available.
        if ( m_pPuzzlePiece.boardSpot == null ) {
            yield break;
        }

        if ( m_pPuzzlePiece.IsAvailable == false ) {
            yield break;
        }

        // Determine move to target.
        int nCheckCol = m_pPuzzlePiece.boardSpot.coordinates.col;
        int nCheckRow = m_pPuzzlePiece.boardSpot.coordinates.row;
        BoardSpot pAttemptSwapBS = null;

        bool bShouldExitBoard = false;
        // Row indices shrink upward. Spots marked offBoard are skipped, so from row 5 with row 4
        // off-board and row 3 on-board, the target is row 3. A null or scroll-clipped spot ends
        // the scan with an exit.
        while ( true ) {
            // Get Board Spot.
            nCheckRow--;
            BoardSpot pAboveSpot = Puzzle.get.GetBoardSpot( new CRPair( nCheckCol, nCheckRow ) );

            if ( pAboveSpot == null || pAboveSpot.isScrollClipped ) {
                // Off board.
                bShouldExitBoard = true;
                break;
            } else if ( pAboveSpot.offBoard == false ) {
                // Possible swap target.
                pAttemptSwapBS = pAboveSpot;
                break;
            }

            // Loop to find any on board spots.
        }

        m_ShouldBlockIdle = true;
        // Either swap or leave.
        if ( bShouldExitBoard ) {
            // Let it leave.
            yield return new WaitForSeconds( 0.25f );
            m_pPuzzlePiece.Die( PuzzlePieceDestroyed.types.climberExited );
            SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_item_recipe_fall");
        } else if ( pAttemptSwapBS.moveable ) {
            // Play Animation.
            yield return new WaitForSeconds( 0.25f );
            m_ClimberAnimator.SetTrigger(m_ToClimbFlag);
            SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_music_note_move_up");
            // If something in there, swap.
            if ( pAttemptSwapBS.puzzlePiece != null ) {
                PuzzlePiece pSwapFrom = m_pPuzzlePiece;
                PuzzlePiece pSwapTo = pAttemptSwapBS.puzzlePiece;

                // Swap.
                CRPair myOriginalCoordinates = pSwapFrom.coordinates;
                pSwapFrom.SwapTo( pSwapTo.coordinates );
                pSwapTo.SwapTo( myOriginalCoordinates );

                // Visual Swap
                pSwapFrom.FlyToCR( m_SwapDelayTime, m_SwapDuration, m_ClimberPieceRotation );
                pSwapTo.FlyToCR( m_SwapDelayTime, m_SwapDuration, m_SwappingPieceRotation);

                // Waits at least one frame, since the flights may not report movement yet, and
                // then waits until no piece on the board is moving.
                do {
                    yield return null;
                } while ( Puzzle.get.anyMoving );
            } else {
                // Calculate traveltime
                // not unscaledDelta so basic pauses dont break animations
                // travel at a constant pace irrespective of board size
                // since it could be inconsistent.  Could consider also using scale to control offset.
                float fTravelTime = 1.0f;
                Vector3 vStart = m_pPuzzlePiece.transform.localPosition;
                // Glides over a fixed one second of scaled time. The sine term lifts z from 0 up
                // to 1 at the midpoint (ratio 0.5) and back to 0 at the end.
                float fStartTime = Time.time;
                while ( true ) {
                    float fRatio = AIUtils.Ratio( Time.time, fStartTime, fStartTime + fTravelTime );
                    if ( fRatio >= 1.0f ) {
                        break;
                    }

                    m_pPuzzlePiece.transform.localPosition = Vector3.Lerp( vStart,
                                                                         pAttemptSwapBS.localPosition,
                                                                         fRatio ) + Vector3.forward * Mathf.Sin( fRatio * Mathf.PI ) * fTravelTime;

                    yield return null;
                }

                // The loop exits before reaching ratio 1, so the board bookkeeping is updated here
                // and the piece is snapped onto the spot's darken transform position.
                m_pPuzzlePiece.coordinates = pAttemptSwapBS.coordinates;
                pAttemptSwapBS.puzzlePiece = m_pPuzzlePiece;
                m_pPuzzlePiece.transform.localPosition = pAttemptSwapBS.darken.transform.localPosition;
            }
        }

        // Reached after every branch, so idle animations resume a full interval after the climb
        // ends.
        m_ShouldBlockIdle = false;
        m_TimeSinceLastIdle = 0.0f;
    }
}
