using leash.core.localization.ui;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using leash.core.logging;

/// <summary>
/// Behavior for a Parakeet which is sent to destroy a target
/// on the board.
/// </summary>
public class PieceAITargeter : MonoBehaviour {
    /// <summary>
    /// Raised in FinishTargeting just before the target spot is hit, and only when the target is a
    /// piece rather than a bird distractor.
    /// </summary>
    public class HitSpotEvent : ZGameEvent {}

    const string k_NormalFlyTrigger = "fly";
    const string k_CarryFlyTrigger = "pickup";
    const string k_NormalFlyStopTrigger = "fly_stop";
    const string k_CarryFlyStopTrigger = "pickup_stop";
    const string k_HorizontalFlyBool = "IsFlyingHorizontal";
    const string k_SkipIntroBool = "SkipIntro";

    /// <summary>
    /// Z value used both for the target position and for the parakeet while it flies, so it is
    /// drawn in front of the board occluder.
    /// </summary>
    const float k_BoardOccluderAdjustment = 3.0f;
    /// <summary>
    /// This is π/2 in radians, used to turn the swoop offset a quarter turn.
    /// </summary>
    const float k_PIHalf = 1.5707964f;

    static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "PieceAITargeter");

    /// How far the flight direction can differ from horizontal and still
    /// play the horizontal flight animation.
    public float         m_FlightDirectionThreshold  = 30.0f;

    /// How much counters the target might be missed if we take the straight path....in units of 1.0 
    public float         m_SwoopDistance = 0.25f;

    /// Localized label.
    public leash.core.localization.ui.TMPro_LocalizedLabel m_HopsLabel;

    /// Puzzle Parakeet Particles for moving
    public GameObject    m_TrailParticleRoot;

    /// Position for the visual mod (ex. sprite) to be attached to.
    public Transform     m_AttachedModParent;

    /// Mod for row clear pieces.
    public GameObject    m_RowClearVisualMod;
    /// Mod for column clear pieces.
    public GameObject    m_ColumnClearVisualMod;
    /// Mod for area clear pieces.
    public GameObject    m_AreaClearVisualMod;

    /// Particle effect for targeting a piece.
    public GameObject    m_TargetedPieceEffect;
    /// Particle effect for hitting a piece.
    public GameObject    m_HitPieceEffect;
    /**
     * The time it takes a parakeet to fly from source to target.
     *
     * @note This is a very specific value in the length of time
     * from the start of the flying animation to the end of the
     * animation where the parakeet hits.
     */
    public float         m_ParakeetFlightTime = 0.0f;

    /// The slope of our hit animation.
    public float         m_QuadraticSlope     = 0.0f;

    /// Sprite for the parakeet.
    public SpriteRenderer m_Sprite               = null;
    /// Animation controller for the parakeet.
    public Animator      m_AnimationController;
    /// Animation for parakeet flight
    public Animation     m_FlightAnimation;

    /// Breakpoint for lerp from normalized interpolated float to slope of hit
    /// position.
    public float         m_NormalizedInterpolationFloat;

    /// Offset point on the normalized interpolation for slope calculation.
    public float         m_NormalizedSwoopOffset;

    /// Visual mod currently attached to the parakeet.
    private GameObject m_AttachedVisualMod;

    /// Whether or not the Parakeet had a chance to increment the
    /// achievement. This prevents Cascades or other extended matching
    /// moves from incrementing the same achievement more than once.
    private bool m_DidIncrementAchievement = false;

    /// Power of this targeter.
    public int m_nPower { get; private set; }

    /// Piece targeting mod
    private PuzzlePiece  m_PuzzlePiece;

    /// Starting Position
    private Vector3      m_StartPosition;

    /// Ending Position
    private Vector3      m_TargetPosition;

    /// Target Board Spot
    private BoardSpot    m_TargetBoardSpot;

    /// Info about the move that caused the hit.
    private Puzzle.HitInfo m_HitInfo;

    /// Blocker we are targeting
    private IceBlock m_TargetingIceBlock;

    /// <summary>
    /// True only after StartTargeting chose a bird distractor ice block as the target.
    /// </summary>
    public bool IsTargetingIceBlock => m_TargetingIceBlock != null;

    /// Event bank for our system
    private ZEventBank   m_EventBank;

    /// Targeted puzzle piece.
    private PuzzlePiece m_TargetPuzzlePiece;

    /// Is Anything still animating?
    private bool m_IsFlyingFinished;
    private bool m_IsTargetingFinished;

    /// <summary>
    /// Sets the Parakeet up to look like the piece it was spawned from.
    /// </summary>
    /// <param name="eType">The PuzzlePieceType of the piece that spawned the parakeet.</param>
    public void SetupForPieceType(PuzzlePiece.eMatchingPieceType eType)
    {
        // Reset both flags so the wait loop at the end of FlyToTarget waits for a fresh flight and
        // a fresh hit.
        m_IsFlyingFinished = false;
        m_IsTargetingFinished = false;

        // Have we already done this? Stop repeated Cascades from incrementing multiple
        // times.
        if (!m_DidIncrementAchievement)
        {
            AchievementTracker.Instance.UpdateAchievementProgressInPuzzle(AchievementInfo.AchievementType.ParakeetsCreate, 1);
            m_DidIncrementAchievement = true;
        }

        // Out-of-range types leave the material, the FX color and m_PuzzlePiece unchanged.
        int nType = (int)eType;
        if ( nType >= 0
             && nType < Puzzle.get.puzzleLevelGameRes.m_SweetpeaMaterials.Count )
        {
            // Get Material for Type.
            Material pMaterial = Puzzle.get.puzzleLevelGameRes.m_SweetpeaMaterials[ nType ];
            // This is the only place m_PuzzlePiece is set, so StartTargeting does nothing unless
            // this ran with an in-range type.
            m_PuzzlePiece = gameObject.GetComponent<PuzzlePiece>();
            if (m_PuzzlePiece != null)
            {
                m_PuzzlePiece.ChangeFXColor(eType);
            }

            // Set the material.
            if (m_Sprite != null)
            {
                m_Sprite.material = pMaterial;
            }
        }
    }

    public void SetToSkipIntro()
    {
        m_AnimationController.SetBool(k_SkipIntroBool, true);
    }


    /// <summary>
    /// Attaching a mod marks the parakeet as carrying, which switches it to the pickup triggers and
    /// the powerup enter animation.
    /// </summary>
    public void SetupForRowClearMerge(PuzzlePiece pOther)
    {
        m_RowClearVisualMod.SetActive(true);
        SpriteRenderer rowClearSprite = m_RowClearVisualMod.GetComponentInChildren<SpriteRenderer>();
        if (rowClearSprite != null)
        {
            int eType = (int)pOther.m_MatchingPieceType;
            if ( eType > -1
                && eType < Puzzle.get.puzzleLevelGameRes.m_RowClearSprites.Count)
            {
                // Get Sprite for Type
                Sprite pVisualModImage = Puzzle.get.puzzleLevelGameRes.m_RowClearSprites[ eType ];
                rowClearSprite.sprite = pVisualModImage;
            }
        }
        AttachVisualMod(m_RowClearVisualMod);

        ChangeEffectColorToMatchMergedPiece(pOther);
    }

    public void SetupForColumnClearMerge(PuzzlePiece pOther)
    {
        m_ColumnClearVisualMod.SetActive(true);
        SpriteRenderer columnClearSprite = m_ColumnClearVisualMod.GetComponentInChildren<SpriteRenderer>();
        if (columnClearSprite != null)
        {
            int eType = (int)pOther.m_MatchingPieceType;
            if ( eType > -1
                && eType < Puzzle.get.puzzleLevelGameRes.m_ColumnClearSprites.Count)
            {
                // Get Sprite for Type
                Sprite pVisualModImage = Puzzle.get.puzzleLevelGameRes.m_ColumnClearSprites[ eType ];
                columnClearSprite.sprite = pVisualModImage;
            }
        }
        AttachVisualMod(m_ColumnClearVisualMod);

        ChangeEffectColorToMatchMergedPiece(pOther);
    }

    public void SetupForAreaClearMerge(PuzzlePiece pOther)
    {
        m_AreaClearVisualMod.SetActive(true);
        SpriteRenderer areaClearSprite = m_AreaClearVisualMod.GetComponentInChildren<SpriteRenderer>();
        if (areaClearSprite != null)
        {
            int eType = (int)pOther.m_MatchingPieceType;
            if ( eType > -1
                && eType < Puzzle.get.puzzleLevelGameRes.m_TempAreaClearSprites.Count)
            {
                // Get Sprite for Type
                Sprite pVisualModImage = Puzzle.get.puzzleLevelGameRes.m_TempAreaClearSprites[ eType ];
                areaClearSprite.sprite = pVisualModImage;
            }
        }
        AttachVisualMod(m_AreaClearVisualMod);

        ChangeEffectColorToMatchMergedPiece(pOther);
    }

    /// <summary>
    /// The mod is recorded even when there is no parent to move it under, so carry behavior still
    /// applies.
    /// </summary>
    private void AttachVisualMod(GameObject visualMod)
    {
        m_AttachedVisualMod = visualMod;

        if (m_AttachedModParent != null)
        {
            // Put visual mod on spotter.
            m_AttachedVisualMod.transform.parent = m_AttachedModParent;
        }
    }

    private void ChangeEffectColorToMatchMergedPiece(PuzzlePiece mergedPiece)
    {
        // Set the parakeet effect color to match the one he just powered.
        SPParakeet sPParakeet = gameObject.GetComponentInChildren<SPParakeet>();
        if (sPParakeet != null)
        {
            sPParakeet.SetEffectColor(mergedPiece);
        }
    }

    /// <summary>
    /// Only hides the mod. The reference is kept, so code after this call still treats the parakeet
    /// as carrying.
    /// </summary>
    private void DetatchVisualMod()
    {
        if (m_AttachedVisualMod != null)
        {
            m_AttachedVisualMod.SetActive(false);
        }
    }

    /// <summary>
    /// Start sets the initial power.
    /// </summary>
    private void Start()
    {
        // SetPower only raises the value, so a higher power set before Start is kept.
        SetPower(1);
    }

    /// <summary>
    ///  Sets the power of this targeter to the specified value, if the power would be increased.
    /// </summary>
    /// <param name="nPower">power</param>
    public void SetPower( int nPower )
    {
        // Never lowers the power. For example, power 3 followed by SetPower(2) stays 3.
        m_nPower = Mathf.Max(m_nPower, nPower);
    }

    /// <summary>
    /// Start the targeting operation.
    /// <param name="bUserTriggered">: cell-bomb created from player move </param>
    /// </summary>
    public IEnumerator StartTargeting( Puzzle pPuzzle, bool bUserTriggered )
    {
        // m_PuzzlePiece is null when SetupForPieceType was not called with an in-range type.
        if ( m_PuzzlePiece == null )
        {
            // Should not happen.
            yield break;
        }

        // Unregister from the objective system
        ObjectiveTracker pObjectiveTracker = gameObject.GetComponent< ObjectiveTracker >();
        if ( pObjectiveTracker != null )
        {
            // Unregister from objectives before the piece leaves the board.
            pObjectiveTracker.PreDestroy( PuzzlePieceDestroyed.types.normal,  m_PuzzlePiece  );
        }

        pPuzzle.IncDestructionRound();

        // The bomb destroys itself.
        BoardSpot pStartingOriginBoardSpot = m_PuzzlePiece.boardSpot;
        if ( pStartingOriginBoardSpot != null )
        {
            // Clear the hit flag on the origin spot before the piece is removed from it.
            pStartingOriginBoardSpot.IsHit = false;
            m_PuzzlePiece.RemoveFromBoard( PuzzlePieceDestroyed.types.normal );
        }

        // Build the targeted spots
        Puzzle.get.m_pAITargetingManager.BuildTargetedSpots();

        // Look for the best target available
        AITargetingManager.ScoredTarget pBestScoredTarget = null;
        List<AITargetingManager.ScoredTarget> pScoredTargetList
                                              = Puzzle.get.m_pAITargetingManager.m_pScoredTargetList;
        if ( pScoredTargetList.Count > 0 )
        {
            pBestScoredTarget = pScoredTargetList[ 0 ];
        }

        // We found one! Lock onto it and start homing!
        if ( pBestScoredTarget != null )
        {
            m_StartPosition = gameObject.transform.localPosition;
            m_TargetBoardSpot = pBestScoredTarget.m_pBS;

            // A bird distractor is flown to directly. It gets no targeting indication, no fill
            // hold and no board hit.
            if(m_TargetBoardSpot.isInIceBlock && m_TargetBoardSpot.boardCell.iceBlock.IceBlockType == PuzzleLevel.IceBlockData.eIceBlockTypes.BirdDistractor)
            {
                m_TargetingIceBlock = m_TargetBoardSpot.boardCell.iceBlock;

                // Get distractor position.
                m_TargetPosition = m_TargetingIceBlock.transform.localPosition
                                   + m_TargetingIceBlock.m_BirdTarget.localPosition;
            } else
            {
                m_TargetingIceBlock = null;
                m_TargetPuzzlePiece = m_TargetBoardSpot.puzzlePiece;

                // Start visual indication.
                Puzzle.get.m_pAITargetingManager.StartTargeting( m_TargetBoardSpot );

                if (m_TargetedPieceEffect != null && m_TargetBoardSpot != null)
                {
                    GameObject pNewFX = Prefabber.Build(m_TargetedPieceEffect
                                                        , m_TargetBoardSpot.transform
                                                        , true);

                    // The effect is parented to the target spot, so a zero local position centers
                    // it there.
                    pNewFX.transform.localPosition = Vector3.zero;
                }

                // Get world position.
                m_TargetPosition = m_TargetBoardSpot.transform.localPosition;
                // Changing np.board occluder (counters getting clipped)
                m_TargetPosition.z = k_BoardOccluderAdjustment;

                // Fill Hold.
                m_TargetBoardSpot.boardCell.AddFillHold();
            }

            // Event Bank for everyone.
            m_EventBank 
                = new ZEventBank(
                      ZEventBank.Listener<PuzzlePieceDestroyed >
                    ( OnPuzzlePieceDestroyed )
                    , ZEventBank.Listener< MecanimTracker.MecanimStateEvent >
                    ( OnMecanimStateEvent )
                );

            // FlyToTarget returns only after both the flight and the hit have finished.
            yield return StartCoroutine(FlyToTarget());
        }
    }


    ///<summary>
    /// Destroy targeted piece
    ///</summary>
    IEnumerator FinishTargeting()
    {
        DetatchVisualMod();

        // The ice block path has no fill hold to release and raises no hit. The enter animation
        // depends on whether a mod was carried.
        if (m_TargetingIceBlock != null)
        {
            // Do animation next.
            if (m_AttachedVisualMod != null)
            {
                m_TargetingIceBlock.PlayBirdWithPowerupEnterAnimation();
            }
            else
            {
                m_TargetingIceBlock.PlayBirdEnterAnimation();
            }
        }
        else
        {
            if ( m_HitPieceEffect != null )
            {
                GameObject pNewFX = Prefabber.Build( m_HitPieceEffect
                                                    , gameObject.transform.parent
                                                    , true );
                pNewFX.transform.localPosition = gameObject.transform.localPosition;

                // Set piece FX to match color of new piece
                ParticleSystem pPS = pNewFX.GetComponent<ParticleSystem>();
                if ( pPS != null )
                {
                    // The hit effect takes the parakeet's own FX color.
                    pPS.startColor = m_PuzzlePiece.m_FXColor;
                }
            }
            ZEventSystem.Raise(new HitSpotEvent());

            Puzzle.HitInfo pHitInfo = new Puzzle.HitInfo();
            pHitInfo.m_eSource = Puzzle.HitInfo.Source.ComboAITargeter;
            // Tag the target piece with this parakeet's type before the hit destroys it.
            if (m_TargetBoardSpot.puzzlePiece != null && m_PuzzlePiece != null)
            {
                m_TargetBoardSpot.puzzlePiece.SetDestroyedByPieceModAndType(PuzzlePieceMod.eTypes.RadialAI, m_PuzzlePiece.m_MatchingPieceType);
            }
            // Wait for the hit to resolve before the fill hold is released.
            yield return StartCoroutine( Puzzle.get.BoardSpotHit( m_TargetBoardSpot
                                                                 , pHitInfo
                                                                 , true
                                                                ) );

            // Remove Fill Hold.
            m_TargetBoardSpot.boardCell.RemoveFillHold();

            Puzzle.get.m_pAITargetingManager.StopTargeting(m_TargetBoardSpot);
        }

        if ( m_TrailParticleRoot != null )
        {
            m_TrailParticleRoot.SetActive( false );
        }

        // Together with m_IsFlyingFinished, this ends the wait loop in FlyToTarget.
        m_IsTargetingFinished = true;
    }

    /***
     * Animate the Parakeet to our target.
     */
    IEnumerator AnimateParakeetToTarget()
    {
        // If we found the animation,
        // rotate and play the animation with
        // code... or we will wind up chasing our tail.
        if ( m_FlightAnimation != null )
        {
            // normalize the distance between the target and start for swooping math
            Vector2 perpendicular = new Vector2(m_TargetPosition.x - m_StartPosition.x,m_TargetPosition.y - m_StartPosition.y);
            // Offset scaled from the start-to-target vector, then turned a quarter turn. The sign
            // of x picks the side, so the swoop bows to the same side of travel for left and right
            // flights. Example: a flight of (4, 0) with a swoop distance of 0.25 gives an offset
            // of length 1 at right angles to the path.
            perpendicular *= m_SwoopDistance;

            // reflection across perpendicular
            if(perpendicular.x > 0)
            {
                perpendicular = AIUtils.Rotate(perpendicular,-k_PIHalf);
            }
            else if(perpendicular.x <= 0)
            {
                perpendicular = AIUtils.Rotate(perpendicular,k_PIHalf);
            }
            m_FlightAnimation.Play();

            while ( m_FlightAnimation.isPlaying )
            {
                Vector3 vLocalPos = gameObject.transform.localPosition;

                // Consider swooping at a constant rate...
                vLocalPos.x = Mathf.Lerp(m_StartPosition.x, m_TargetPosition.x, m_NormalizedInterpolationFloat);
                vLocalPos.y = Mathf.Lerp(m_StartPosition.y, m_TargetPosition.y, m_NormalizedInterpolationFloat);

                vLocalPos.x = vLocalPos.x + Mathf.Lerp(0, perpendicular.x, m_NormalizedSwoopOffset);
                vLocalPos.y = vLocalPos.y + Mathf.Lerp(0, perpendicular.y, m_NormalizedSwoopOffset);

                // wait until next frame to reset this objects position and amount of swoop offsets
                gameObject.transform.localPosition = vLocalPos;

                // Position is recomputed once per frame until the animation ends.
                yield return null;
            }
        }

        // do whatever the flight animation was set to when the fight is done aka Zoom out into the distance.
        if ( m_AttachedVisualMod != null )
        {
            m_AnimationController.SetTrigger( k_CarryFlyStopTrigger );
        }
        else
        {
            m_AnimationController.SetTrigger( k_NormalFlyStopTrigger );
        }

        // Make sure we're all the way at the end. This will take one more frame than the normal animation.
        gameObject.transform.localPosition = m_TargetPosition;
        m_IsFlyingFinished = true;
    }

    public void StartFlyOffscreen(Vector3 startPosition) {
        gameObject.transform.localPosition = m_StartPosition = startPosition;
        //fly in a straight line offscreen
        m_TargetPosition = m_StartPosition + Quaternion.AngleAxis(Random.value*360f,Vector3.forward) *
                           new Vector3(10.0f,0.0f,0.0f);
        m_EventBank = new ZEventBank(
              ZEventBank.Listener<MecanimTracker.MecanimStateEvent >
            ( FlyingAwayMecanimStateEvent )
        );
        // Not awaited. The piece dies when the animator reports the hit.
        StartCoroutine(FlyToTarget());
    }

    private IEnumerator FlyToTarget()
    {
        // Change Sorting Layer so Parakeets fly over the Piece Effects Layer.
        m_Sprite.sortingLayerName = "PuzzleGrid Above Board";
        Vector3 position = gameObject.transform.position;
        // Sets the world-space z, while the target z is set in local space.
        position.z = k_BoardOccluderAdjustment;
        gameObject.transform.position = position;

        // Check if left is greater than right because sweetpea defaults to flying left.
        if (m_StartPosition.x > m_TargetPosition.x) {
            // Flip the parakeet to fly left
            Vector3 scale = gameObject.transform.localScale;
            scale.x = scale.x * -1;
            gameObject.transform.localScale = scale;

            // Flip the attached mod as well.
            if (m_AttachedVisualMod != null) {
                // The mod is flipped separately so it faces the same way as the parakeet.
                Vector3 modScale = m_AttachedVisualMod.transform.localScale;
                modScale.x = modScale.x * -1;
                m_AttachedVisualMod.transform.localScale = modScale;
            }
        }

        // Have mecanim do my work for me.
        if ( m_AnimationController != null )
        { 
            // Activate trail particles only when flying.
            if ( m_TrailParticleRoot != null )
            {
                m_TrailParticleRoot.SetActive( true );
            }

            // Carrying a thing.
            if ( m_AttachedVisualMod != null )
            {
                m_AnimationController.SetTrigger( k_CarryFlyTrigger );
            }
            else
            {
                // Calculate the angle of the flight direction.
                float radians = Mathf.Atan2(Mathf.Abs(m_StartPosition.y - m_TargetPosition.y)
                                            , Mathf.Abs(m_StartPosition.x - m_TargetPosition.x));
                float degrees = radians * Mathf.Rad2Deg;

                // If the angle falls in the horizontal range
                // set the horizontal flying bool so the control
                // animation knows to extend the tail for better
                // aerodynamics.
                float horizontalRange = 90.0f - m_FlightDirectionThreshold;

                if ( degrees <= horizontalRange )
                {
                    // Only ever set true here and never cleared.
                    m_AnimationController.SetBool( k_HorizontalFlyBool, true );
                }

                // Not carrying anything.
                m_AnimationController.SetTrigger( k_NormalFlyTrigger );
            }
        }
        else
        {
            // Without an animator, no state events arrive, so the flight and the hit never happen.
            s_Log.Assert(false, "StartTargeting", "There was no animation controller to play Parakeet animations.");
            yield break;
        }

        // Wait for things to finish.
        while (m_IsFlyingFinished == false || m_IsTargetingFinished == false) {
            yield return null;
        }
    }

    private void OnMecanimStateEvent(MecanimTracker.MecanimStateEvent e) {
        // State events are raised globally, so ignore those from other parakeets' animators.
        if (e.CallingAnimator == m_AnimationController) {
            switch ( e.m_StateEvent )
            {
                // Movement starts on the animator's state, not when the fly trigger is set.
                case MecanimTracker.StateEvents.ParakeetFlyStart:
                    StartCoroutine(AnimateParakeetToTarget());
                    break;

                case MecanimTracker.StateEvents.ParakeetHitTarget:
                    StartCoroutine(FinishTargeting());
                    break;

                case MecanimTracker.StateEvents.ParakeetDestroy:
                    // A parakeet that went to an ice block is not killed here.
                    if ( m_TargetingIceBlock == null )
                    {
                        m_PuzzlePiece.Die( PuzzlePieceDestroyed.types.normal );
                    }
                    break;
            }
        }
    }

    private void FlyingAwayMecanimStateEvent(MecanimTracker.MecanimStateEvent e) {
        if (e.CallingAnimator == m_AnimationController) {
            switch ( e.m_StateEvent )
            {
                case MecanimTracker.StateEvents.ParakeetFlyStart:
                    StartCoroutine(AnimateParakeetToTarget());
                    break;

                case MecanimTracker.StateEvents.ParakeetHitTarget:
                    // Flying away hits nothing. The piece just dies when the hit state is reached.
                    m_PuzzlePiece.Die( PuzzlePieceDestroyed.types.normal );
                    break;
            }
        }
    }
    


    /// Event Callback for PuzzlePieceDestroyed
    private void OnPuzzlePieceDestroyed( PuzzlePieceDestroyed e )
    {
        // This was our target, time to get ourselves destroyed.
        if ( e.pp == m_TargetPuzzlePiece )
        {
            // Remove Fill Hold.
            m_TargetBoardSpot.boardCell.RemoveFillHold();
        }
    }

    /// On Destroyed listener for cleanup.
    private void OnDestroy()
    {
        // Null when no target was found, because the bank is only made after a target is chosen.
        if ( m_EventBank != null )
        {
            m_EventBank.RemoveAll();
            m_EventBank = null;
        }
    }
}
