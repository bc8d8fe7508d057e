/*
 * Tracks one level goal of a given type. It counts collections against a target, moves from
 * Inactive to Active to Complete, and pushes the count to show on the HUD through events. Pieces
 * reported by a tracker sit in a pending list first, so completion and respawn math can allow for
 * them before the collect lands. Once active, each pending collect can schedule new objective
 * pieces, either requested at once or through respawn trackers whose event later triggers the
 * request. Targets for some types are read from the board on the first read of the remaining
 * count, and ClearEvents drops the respawn listener the constructor registers.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using leash.core.logging;
using leash.core.subsystems;

using leash.game;

public class Objective
{
    static readonly LogEmitter s_Log = new LogEmitter(LogGroups.Game, "Objective");

    /// <summary>
    /// None is -1, so Dropper1 is 0 and Count ends up equal to the number of members after None.
    /// </summary>
    public enum Types
    {
        None = -1,
        Dropper1,
        Dropper2,
        Dropper3,
        Dropper4,  //We have to manually enumerate this because it doesn't infinitely continue the normal catch case (for example, "Dropper5" is not a valid enum)
        BoardRevealAny,
        Paint,
        Ice,
        Climber,
        Score,
        EvilWall,
        UNASSIGNED1,
        MatchingTypeP1,
        MatchingTypeP2,
        MatchingTypeP3,
        MatchingTypeP4,
        MatchingTypeP5,
        MatchingTypeP6,
        MoveableWall,
        Case,
        LineClear,
        Clock,
        BoardDiggingAny,
        AreaBomb,
        ColorBomb,
        ColorPainter,
        RadialAI,
        NormanLight,
        BreakableWall,
        StationaryTileDestroyers,
        StationaryTileDestroyersHard,
        NormanVents,
        Count
    }

    public enum States
    {
        Inactive,
        Active,
        Complete
    }
    /// <summary>
    /// Static means remaining is target minus collected; DrivenByBoardState makes GetRemaining read
    /// live board reference counts for the reveal, digging, ice and evil wall types, while other
    /// types still use the static math.
    /// </summary>
    public enum CountType
    {
        Static,
        DrivenByBoardState
    }

    private CountType m_eCountType = CountType.Static;
    private int m_nTarget = 0;    
    private int m_nCollected = 0;
    /// <summary>
    /// Trackers counted for this move but not yet collected; they lower the respawn need and can
    /// finish the objective early through IsCompleteAfterPending.
    /// </summary>
    private List<ObjectiveTracker> m_pPendingCollect = new List<ObjectiveTracker>();
    private List<string> m_pValidRespawnCoordinates;
    /// <summary>
    /// Respawn trackers scheduled but not yet fired; TryRespawn subtracts their count so the same
    /// shortfall is not scheduled twice.
    /// </summary>
    private List<ObjectiveRespawnTracker> m_RespawnTrackers = new List<ObjectiveRespawnTracker>();
    private int m_nLimitRespawnByMaxOnboard = 0;

    private Types m_eType;
    private States m_eState;
    private Sprite m_pHUDSprite;
    private Material m_HUDMaterial;
    private ObjectiveResourceInfo m_pInfo;
    /// <summary>
    /// Stays false until TryInitializeTarget finishes, so targets that depend on the board are
    /// computed lazily and can be retried.
    /// </summary>
    private bool m_bTargetInitialized;
    private ZEventBank m_EventBank;

    /// <summary>
    /// With a null leaf only the state is set: the type stays at its default of 0 (Dropper1), and
    /// the info, coordinate list and event bank stay null.
    /// </summary>
    public Objective(ObjectiveTreeDefinition.Leaf pLeaf)
    {
        m_eState = States.Inactive;

        if (pLeaf != null)
        {
            m_eType = pLeaf.m_Type;
            m_eCountType = pLeaf.m_CountType;
            m_nCollected = 0;
            m_nTarget = pLeaf.m_Count;
            m_nLimitRespawnByMaxOnboard = pLeaf.m_RespawnInfo.m_LimitByMaxOnBoard;
            m_pValidRespawnCoordinates = new List<string>(pLeaf.m_RespawnInfo.m_ValidCoordinates);

            m_pInfo = ObjectiveUtils.GetObjectiveResourceInfo(m_eType);
            
            s_Log.Assert(m_pInfo != null, "ctor", "Missing objective resource info for type.");

            //try to get an override from the scene resource, and if it exists, use that, otherwise just get the default info

            var sceneObjOverride = ObjectiveUtils.TryGetObjectiveOverride(SubsystemContainerSingleton<GameSystems>.Get<IGameManager>().SelectedLevelRuntime.SceneResourceID, m_eType);

            if (sceneObjOverride != null && sceneObjOverride.m_HUDSprite != null)
            {
                m_pHUDSprite = sceneObjOverride.m_HUDSprite;
                m_HUDMaterial = sceneObjOverride.m_Material;
            }
            else
            {
                SpriteAndMaterial spriteMat = m_pInfo.GetHUDSprite();
                m_pHUDSprite = spriteMat.Sprite;
                m_HUDMaterial = spriteMat.Material;
            }
            
            m_EventBank = new ZEventBank();
            m_EventBank.Add(ZEventBank.Listener<ObjectiveRespawnPieceRequestEvent>(OnObjectiveRespawnPieceRequest));
        }
    }

    public bool IsComplete
    {
        get { return m_eState == States.Complete; }
    }

    /// <summary>
    /// True once the pending pieces cover what is left; for example, with Remaining 2 and two
    /// pending trackers this is already true.
    /// </summary>
    public bool IsCompleteAfterPending
    {
        get { return Remaining <= m_pPendingCollect.Count; }
    }

    public bool CakeRevealSpecificIsCompleteAfterPending
    {
        get { return Remaining <= m_pPendingCollect.Count; }
    }

    public bool IsInactive
    {
        get { return m_eState == States.Inactive; }
    }

    public bool IsActive
    {
        get { return m_eState == States.Active; }
    }

    public int Remaining
    {
        get { return GetRemaining(); }
    }

    public int Target
    {
        get { return m_nTarget; }
    }

    public Types ObjectiveType
    {
        get { return m_eType; }
    }

    public Sprite HUDSprite
    {
        get { return m_pHUDSprite; }
    }

    public Material HUDMaterial
    {
        get { return m_HUDMaterial; }
    }

    public void ClearEvents()
    {
        if (m_EventBank != null)
        {
            m_EventBank.RemoveAll();
            m_EventBank = null;
        }
    }

    /// <summary>
    /// The tracker leaves the pending list before counting, so pending-aware values such as ice and
    /// evil wall remaining are not counted twice.
    /// </summary>
    public bool TryCollect(ObjectiveTracker pTracker)
    {
        m_pPendingCollect.Remove(pTracker);
        return TryCollect(pTracker.m_Type);
    }

    /// <summary>
    /// Gives false for another type or an objective that is not active. Complete is set only when
    /// Remaining reads 0; because GetRemaining clamps at 0, collecting more than the target still
    /// completes. The collected event goes out before the state changes.
    /// </summary>
    public bool TryCollect(Types eType, int nAmount = 1)
    {
        if (m_eType != eType || !IsActive)
            return false; //we didn't collect, and it was beyond our control

        m_nCollected += nAmount;
        
        ZEventSystem.Raise<ObjectiveCollectedEvent>(new ObjectiveCollectedEvent(eType, m_nTarget, m_nCollected, nAmount));
        
        if (Remaining == 0)
        {
            m_eState = States.Complete;
        }

        UpdateHUD();
        return true; //we collect
    }

    /// <summary>
    /// Same collect path as TryCollect, but ManuallyUpdateHud must be called afterwards for the HUD
    /// to show it.
    /// </summary>
    public bool TryCollectNoHudUpdate(ObjectiveTracker pTracker)
    {
        m_pPendingCollect.Remove(pTracker);
        return TryCollectNoHudUpdate(pTracker.m_Type);
    }

    /// <summary>
    /// Matches TryCollect(Types, int) step for step except that no HUD update event is raised.
    /// </summary>
    public bool TryCollectNoHudUpdate(Types type, int amount = 1)
    {
        if (m_eType != type || !IsActive)
        {
            return false; //we didn't collect, and it was beyond our control
        }

        m_nCollected += amount;
        
        ZEventSystem.Raise<ObjectiveCollectedEvent>(new ObjectiveCollectedEvent(type, m_nTarget, m_nCollected, amount));
        
        if (Remaining == 0)
        {
            m_eState = States.Complete;
        }
        
        return true; //we collect
    }

    public int GetMaxOnBoardLimit()
    {
        return m_nLimitRespawnByMaxOnboard;
    }

    /// <summary>
    /// Sends the remaining count, or the fixed target when the resource info asks for the target to
    /// be shown instead.
    /// </summary>
    private void UpdateHUD()
    {
        int value = Remaining;
        
        if (m_pInfo.m_DisplayTargetInsteadOfRemainingOnHUD)
        {
            value = m_nTarget;
        }

        ZEventSystem.Raise<UIObjectiveHUD.ObjectiveUpdateHUDEvent>(
            new UIObjectiveHUD.ObjectiveUpdateHUDEvent(m_eType, value));
    }

    public void ManuallyUpdateHud()
    {
        UpdateHUD();
    }

    /// <summary>
    /// Only board-driven objectives refresh here, because a new tracker changes the board count
    /// they read.
    /// </summary>
    public void ObjectiveTrackerCreated(ObjectiveTracker pTracker)
    {
        if (m_eType != pTracker.m_Type || !IsActive)
            return;

        if (m_eCountType == CountType.DrivenByBoardState)
        {
            UpdateHUD();
        }
    }

    /// <summary>
    /// Records the tracker for this move, then checks whether replacement pieces are now needed.
    /// </summary>
    public void TryPendingCollect(ObjectiveTracker pTracker)
    {
        if (m_eType != pTracker.m_Type || !IsActive)
            return;

        m_pPendingCollect.Add(pTracker);

        TryRespawn();
    }

    /// <summary>
    /// Example: Remaining 5, one pending, two on board, limit 3 gives 4 still needed, 2 uncovered,
    /// clamped to at most 3 - 2 = 1 to respawn.
    /// </summary>
    private int GetNumToRespawn(int nOnBoardLimit)
    {
        int nRefCount = ObjectiveManager.get.GetObjectiveRefCount(m_eType); //How many pieces are currently on the boards of this type.
        int nIncompleteLeft = Remaining - m_pPendingCollect.Count; // How many pieces are left to collect, given the ones picked up this move.
        int nOutstandingRespawnTrackers = nIncompleteLeft - nRefCount; // How many pieces need to respawn that haven't already been accounted for with respawn trackers.
        return Mathf.Clamp(nOutstandingRespawnTrackers, 0, nOnBoardLimit - nRefCount); //How many objective respawn trackers should we create.
    }

    /// <summary>
    /// Respawn happens only when the type lists respawn piece ids, no external system handles it,
    /// and there is no timed fill data.
    /// </summary>
    private void TryRespawn()
    {
        if (m_pInfo.m_RespawnInfo.m_RespawnPieceIds.Count > 0
            && !m_pInfo.m_RespawnInfo.m_ExternalSystemWillHandleRespawn
            && !ObjectiveUtils.HasTimedFilledData())
        {
            int nRespawnTrackersNeededToRespawn = GetNumToRespawn(m_nLimitRespawnByMaxOnboard) - m_RespawnTrackers.Count;

            if (nRespawnTrackersNeededToRespawn > 0)
            {
                // The level either asks for a piece right away or delays it by a random number of
                // moves through a tracker.
                if (Puzzle.get.puzzleLevelData.PuzzleLevel.m_SpawnDropperOnCollect)
                {
                    RequestObjectivePiece();
                }
                else
                {
                    PuzzleLevelGameRes.DropperRespawnSettings dropperRespawnSettings = Puzzle.get.puzzleLevelGameRes.m_DropperRespawnSettings;

                    // The upper argument is one past the configured maximum number of moves before
                    // respawn.
                    int nMovesBeforeRespawn = PuzzleRandomNumberSequence.Get().Range(dropperRespawnSettings.m_MinMovesBeforeRespawn, dropperRespawnSettings.m_MaxMovesBeforeRespawn + 1);

                    m_RespawnTrackers.Add(new ObjectiveRespawnTracker(nMovesBeforeRespawn));
                }
            }
        }
    }

    /// <summary>
    /// Remove succeeds only for trackers this objective created, so requests meant for other
    /// objectives are ignored.
    /// </summary>
    private void OnObjectiveRespawnPieceRequest(ObjectiveRespawnPieceRequestEvent e)
    {
        if (m_RespawnTrackers.Remove(e.m_RespawnTracker))
        {
            RequestObjectivePiece();
        }
    }

    private void RequestObjectivePiece()
    {
        // Picks one of the configured respawn piece set ids at a random index and asks the level
        // data to spawn it.
        string sPieceSetID = m_pInfo.m_RespawnInfo.m_RespawnPieceIds[PuzzleRandomNumberSequence.Get().Range(0, m_pInfo.m_RespawnInfo.m_RespawnPieceIds.Count)];
        Puzzle.get.puzzleLevelData.PieceRequest(sPieceSetID, 0);
    }

    /// <summary>
    /// Asserts the objective was inactive, then runs a respawn check straight away so the board can
    /// be topped up from the start.
    /// </summary>
    public void Activate()
    {
        s_Log.Assert(IsInactive, "Activate", "Attempted to double activate an objective");
        m_eState = States.Active;
        TryRespawn();
    }

    /// <summary>
    /// True only for a piece set this objective respawns while GetNumToRespawn still reports a need
    /// under the given on-board limit.
    /// </summary>
    public bool ShouldRespawnPieceSetID(string sPieceSetID, int nOnBoardLimit)
    {
        if (!m_pInfo.m_RespawnInfo.m_RespawnPieceIds.Contains(sPieceSetID))
            return false;

        if (GetNumToRespawn(nOnBoardLimit) == 0)
            return false;

        return true;
    }

    /// <summary>
    /// bMatched becomes true whenever the piece set belongs to this objective, even if the spot is
    /// rejected; the result is true only when the spot's coordinates equal one of the listed
    /// coordinate strings, and a null spot never matches.
    /// </summary>
    public bool IsValidRespawnBoardSpot(BoardSpot pBoardSpot, string sPieceSetID, ref bool bMatched)
    {
        if (!m_pInfo.m_RespawnInfo.m_RespawnPieceIds.Contains(sPieceSetID))
            return false;

        bMatched = true;

        foreach (string s in m_pValidRespawnCoordinates)
        {
            CRPair crPair = new CRPair(s);

            if (pBoardSpot != null)
            {
                if (pBoardSpot.coordinates.Equals(crPair))
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Passes the hold operation to every pending tracker, so the next move waits for their
    /// collection.
    /// </summary>
    public void HavePendingHoldNextMoveOperation(PuzzleNextMoveOperation pHoldNextMoveOperation)
    {
        for (int i = 0; i < m_pPendingCollect.Count; i++)
        {
            m_pPendingCollect[i].HoldNextMoveOperation(pHoldNextMoveOperation);
        }
    }

    /// <summary>
    /// Paint and NormanLight return before setting the initialized flag when no board exists, so a
    /// later read tries again. Board-count types take the live count at first read as their target,
    /// and Score uses the first star score.
    /// </summary>
    private void TryInitializeTarget()
    {
        switch (m_eType)
        {
            case Types.Paint:
            case Types.NormanLight:
                if (Puzzle.get == null || Puzzle.get.board == null)
                    return;
                else
                {
                    m_eCountType = CountType.Static;
                    m_nTarget = ObjectiveUtils.GetPaintTargetCount();
                }
                break;
            case Types.BoardRevealAny:
            case Types.Ice:
            case Types.EvilWall:
            case Types.BoardDiggingAny:
                m_nTarget = ObjectiveManager.get.GetObjectiveRefCount(m_eType);
                break;
            case Types.Score:
                m_eCountType = CountType.Static;
                List<int> starScores = Puzzle.get.puzzleLevelData.PuzzleLevel.m_StarScores;
                m_nTarget = starScores[0];
                break;
            default:
                // none
                break;
        }

        m_bTargetInitialized = true;
    }

    /// <summary>
    /// False for another type, an objective that is not active, or one with nothing left; unlike
    /// TryCollect, this changes no state.
    /// </summary>
    public bool WillCollect(ObjectiveTracker pTracker)
    {
        if (m_eType != pTracker.m_Type || !IsActive)
            return false; //doesn't belong to me

        if (GetRemaining() == 0)
            return false; //I'm already done

        return true;
    }

    public bool IsAnyDropperType()
    {
        switch (m_eType)
        {
            case Types.Dropper1:
            case Types.Dropper2:
            case Types.Dropper3:
            case Types.Dropper4:
                return true;
            default:
                return false;
        }
    }

    public bool IsAnyMatchingPieceType()
    {
        switch (m_eType)
        {
            case Types.Climber:
            case Types.MatchingTypeP1:
            case Types.MatchingTypeP2:
            case Types.MatchingTypeP3:
            case Types.MatchingTypeP4:
            case Types.MatchingTypeP5:
            case Types.MatchingTypeP6:
            case Types.MoveableWall:
            case Types.LineClear:
            case Types.Clock:
            case Types.AreaBomb:
            case Types.ColorBomb:
            case Types.ColorPainter:
            case Types.RadialAI:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Example: an ice objective with 3 on the board and 1 pending reads 4, while a static
    /// objective with target 10 and 12 collected reads 0.
    /// </summary>
    private int GetRemaining()
    {
        if (!m_bTargetInitialized)
            TryInitializeTarget();

        if (m_eCountType == CountType.DrivenByBoardState)
        {
            switch (m_eType)
            {
                case Types.BoardRevealAny:
                case Types.BoardDiggingAny:
                    return ObjectiveManager.get.GetObjectiveRefCount(m_eType);
                case Types.Ice:
                case Types.EvilWall:
                    return ObjectiveManager.get.GetObjectiveRefCount(m_eType) + m_pPendingCollect.Count;
            }
        }

        return Mathf.Max(0, m_nTarget - m_nCollected);
    }

    /// <summary>
    /// Sets Complete directly, with no collect event and no HUD update.
    /// </summary>
    public void Debug_SetComplete()
    {
        m_eState = States.Complete;
    }
}
