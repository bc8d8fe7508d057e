/*
 * Keeps the singleton that runs a level's objectives. Setup builds an ObjectiveTree, and
 * TryInitialize pulls the first active objectives from it. ObjectiveTracker components then report
 * when they are created, pre-destroyed, destroyed or collected by hand, and each active Objective
 * gets a chance to count them. After every collect that lands, CheckForProgress decides whether
 * the level is complete or only the current wave is done. A finished wave sets a flag;
 * CheckProgressPostCascade animates the list out, and the Mecanim animation-out event loads the
 * next wave and animates it back in. Score changes arrive through PuzzleProgressEvent, and a
 * per-type count tracks how many trackers of each objective type are alive.
 */
#define ENABLE_LOG_INFO

using System.Collections.Generic;
using leash.core.logging;

public class ObjectiveManager : UnityEngine.MonoBehaviour
{
    #region Events
    /// <summary>
    /// Raised by SetupActiveObjectives whenever it has just loaded a non-empty set of active
    /// objectives; it carries no data.
    /// </summary>
    public class ObjectiveUpdateHUDEvent : ZGameEvent
    {

    }

    /// <summary>
    /// Raised when the last wave finishes and the state moves to Complete.
    /// </summary>
    public class WaveObjectiveCompleteUpdateHUDEvent : ZGameEvent
    {

    }

    /// <summary>
    /// Asks for the objective list to animate in (true) or out (false);
    /// ObjectiveAnimationOutComplete is what this class waits for before loading the next wave.
    /// </summary>
    public class AnimateObjectiveList : ZGameEvent
    {
        public bool m_AnimateIn;

        public AnimateObjectiveList(bool animateIn)
        {
            m_AnimateIn = animateIn;
        }
    }
    #endregion

    #region Public_Properties
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so it is null whenever no instance is enabled;
    /// HasObjectives checks it for null before touching the tree.
    /// </summary>
    public static ObjectiveManager get { get; private set; }
    /// <summary>
    /// True only after an enabled instance has run Setup with a valid definition.
    /// </summary>
    public static bool HasObjectives { get { return get != null && get.m_pObjectiveTree != null; } }
    /// <summary>
    /// Number of leaf objectives in the whole tree across all waves, set by Setup.
    /// </summary>
    public int NumTotalObjectives { get; private set; }
    public int NumActiveObjectives { get { return m_pActiveObjectives.Count; } }
    /// <summary>
    /// Complete is reached only when every active objective is done and no waves remain.
    /// </summary>
    public bool IsComplete { get { return m_eState == States.Complete; } }
    /// <summary>
    /// These flags are cached by SetupActiveObjectives and change only when a new set of objectives
    /// is loaded, not as objectives finish.
    /// </summary>
    public bool IsAnyActiveObjectiveDropper { get { return m_bIsAnyActiveObjectiveDropper; } }
    public bool IsAnyActiveObjectivePaint { get { return m_bIsAnyActiveObjectivePaint; } }
    public bool IsAnyActiveObjectiveMatchingPieceType { get { return m_bIsAnyActiveObjectiveMatchingPieceType; } }
    public bool IsAnyActiveObjectiveBoardReveal { get { return m_bIsAnyActiveObjectiveBoardReveal; } }
    public bool IsAnyActiveObjectiveDigging { get { return m_bIsAnyActiveObjectiveDigging; } }
    public bool IsAnyActiveObjectiveSquirrel { get { return m_bIsAnyActiveObjectiveSquirrel; } }
    public bool IsAnyActiveObjectiveNormanLight { get { return m_bIsAnyActiveObjectiveNormanLight;  } }
    #endregion // Public_Properties

    #region Lifetime
    void OnEnable()
    {
        // Registers as the single instance; a second enabled instance would replace it.
        get = this;

        // Score changes feed Score objectives, and the Mecanim event signals when the objective
        // list has finished animating out.
        m_pEventBank = new ZEventBank    // Note: types specified to prevent ambiguity.
	    ( 
		    ZEventBank.Listener<PuzzleProgressEvent>( OnPuzzleProgressEvent ),
            ZEventBank.Listener<MecanimTracker.MecanimStateEvent>(OnMecanimStateEvent)
	    );
    }

    void OnDisable()
    {
        get = null;

        if (m_pEventBank != null)
        {
            // Removing the listeners and clearing each objective's event hooks stops a disabled
            // manager from reacting to anything further.
            m_pEventBank.RemoveAll();
            m_pEventBank = null;
        }

        for (int i = 0; i < m_pActiveObjectives.Count; i++)
            m_pActiveObjectives[i].ClearEvents();

        m_pActiveObjectives.Clear();
    }

    /// <summary>
    /// Builds a fresh tree and resets the counts but activates nothing; TryInitialize does that. An
    /// invalid definition returns early and leaves the previous tree and counts untouched.
    /// </summary>
    public void Setup(ObjectiveTreeDefinition.Root pDefinition)
    {
        if (!pDefinition.IsValid)
            return;

        m_pObjectiveTree = new ObjectiveTree(pDefinition);

        // Every per-type tracker count starts again at zero, so trackers counted before this call
        // are forgotten.
        for (int nI = 0; nI < m_aObjectiveRefCounts.Length; ++nI)
        {
            m_aObjectiveRefCounts[nI] = 0;
        }

        m_nNumActivatedObjectives = 0;

        NumTotalObjectives = m_pObjectiveTree.GetNumObjectives();
        // Zero unless the tree root is a Series of two or more children.
        m_NumWavesRemaining = m_pObjectiveTree.GetNumWaves();
    }

    /// <summary>
    /// Loads and activates the first objectives once Setup has built a tree; without a tree it does
    /// nothing.
    /// </summary>
    public static void TryInitialize()
    {
        if (HasObjectives)
            get.CheckForProgress( true );
    }

    public void UpdateHud()
    {
        for (int nIndex = 0; nIndex < m_pActiveObjectives.Count; ++nIndex)
        {
            m_pActiveObjectives[nIndex].ManuallyUpdateHud();
        }
    }

    /// <summary>
    /// Starts the move to the next wave once the current one is done. It animates the list out and
    /// marks a change pending, which keeps UpdateActiveObjectives from triggering again until
    /// OnObjectivesAnimatedOut loads the next wave. Does nothing if no wave is waiting.
    /// </summary>
    public void CheckProgressPostCascade()
    {
        if (m_ShouldShowNextWave)
        {
            ZEventSystem.Raise(new AnimateObjectiveList(false));
            m_PendingChange = true;
            m_ShouldShowNextWave = false;
        }
    }

    /// <summary>
    /// Only the animation-out-complete state matters here; it is the last step of a wave change.
    /// </summary>
    public void OnMecanimStateEvent(MecanimTracker.MecanimStateEvent e)
    {
        if(e.m_StateEvent == MecanimTracker.StateEvents.ObjectiveAnimationOutComplete)
            OnObjectivesAnimatedOut();
    }
    #endregion // Lifetime


    #region Private_Common
    /// <summary>
    /// With init true it loads and activates objectives from the tree; otherwise it only checks
    /// whether the wave has finished.
    /// </summary>
    void CheckForProgress(bool init = false)
    {
        if (init)
        {
            SetupActiveObjectives();
            if (ShouldObjectivesAnimatePostInit())
            {
                // Animate the initial objective list in
                ZEventSystem.Raise(new AnimateObjectiveList(true));
            }
        }
        else
        {
            UpdateActiveObjectives();
        }

        // An empty active list counts as all complete. For a one-wave tree m_NumWavesRemaining
        // stays 0 from Setup, so finishing its objectives completes the level here; with several
        // waves it stays above 0 until UpdateActiveObjectives finds none left.
        if (AreAllActiveObjectivesComplete() && m_NumWavesRemaining == 0)
        {
            m_eState = States.Complete;
        }
        else
        {
            m_eState = States.Initialized;
        }
    }

    /// <summary>
    /// Offers the tracker to every active objective and ignores blocked trackers. Because |= does
    /// not short-circuit, every objective still gets the offer after one accepts.
    /// </summary>
    void Collect(ObjectiveTracker pTracker)
    {
        if (pTracker.BlockCollect)
            return;

        bool bIsAnyCollects = false;

        for (int nIndex = 0; nIndex < m_pActiveObjectives.Count; ++nIndex)
        {
            bIsAnyCollects |= m_pActiveObjectives[nIndex].TryCollect(pTracker);
        }

        if (bIsAnyCollects)
        {
            CheckForProgress();

            // For these types a finished wave moves on at once, unless the board is still
            // cascading, in which case the wave change waits for a later call to
            // CheckProgressPostCascade.
            if (ShouldForceUpdate(pTracker.m_Type))
            {
                if (!Puzzle.get.isCascading)
                {
                    CheckProgressPostCascade();
                }
            }
        }
    }

    /// <summary>
    /// Serves ManualCollect trackers. Unlike Collect it does not test BlockCollect, since
    /// ObjectiveTracker.ManuallyCollect checks that before calling, and it can skip the HUD update.
    /// </summary>
    void ManuallyCollect(ObjectiveTracker tracker, bool updateHud)
    {
        bool isAnyCollects = false;

        for (int i = 0; i < m_pActiveObjectives.Count; ++i)
        {
            if (updateHud)
            {
                isAnyCollects |= m_pActiveObjectives[i].TryCollect(tracker);
            }
            else
            {
                isAnyCollects |= m_pActiveObjectives[i].TryCollectNoHudUpdate(tracker);
            }
        }

        if (isAnyCollects)
        {
            CheckForProgress();
        }
    }

    /// <summary>
    /// Lists the tracker types whose collection may start a wave change straight away in Collect.
    /// </summary>
    bool ShouldForceUpdate(Objective.Types type)
    {
        switch (type)
        {
            case Objective.Types.RadialAI:
            case Objective.Types.BreakableWall:
            case Objective.Types.MoveableWall:
            case Objective.Types.Case:
            case Objective.Types.StationaryTileDestroyers:
            case Objective.Types.StationaryTileDestroyersHard:
            case Objective.Types.LineClear:
            case Objective.Types.AreaBomb:
            case Objective.Types.ColorBomb:
            case Objective.Types.ColorPainter:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Offers the amount to every active objective as a Score collect, then rechecks progress only
    /// if some objective took it.
    /// </summary>
    void CollectScore(int nAmount)
    {
        bool bIsAnyCollects = false;

        for (int nIndex = 0; nIndex < m_pActiveObjectives.Count; ++nIndex)
        {
            bIsAnyCollects |= m_pActiveObjectives[nIndex].TryCollect(Objective.Types.Score, nAmount);
        }

        if (bIsAnyCollects)
        {
            CheckForProgress();
        }
    }

    /// <summary>
    /// Records a collect that will land later, for trackers whose collect time is not OnPreDestroy;
    /// progress is rechecked by the caller.
    /// </summary>
    void AddPendingCollect(ObjectiveTracker pTracker)
    {
        for (int nIndex = 0; nIndex < m_pActiveObjectives.Count; ++nIndex)
        {
            m_pActiveObjectives[nIndex].TryPendingCollect(pTracker);
        }

    }

    /// <summary>
    /// Returns true for an empty list.
    /// </summary>
    bool AreAllActiveObjectivesComplete()
    {
        bool bIsAllComplete = true;

        for (int nIndex = 0; nIndex < m_pActiveObjectives.Count; ++nIndex)
        {
            bIsAllComplete &= m_pActiveObjectives[nIndex].IsComplete;
        }

        return bIsAllComplete;
    }

    /// <summary>
    /// Appends the objectives the tree newly activates. The tree hands out only inactive ones, so
    /// callers clear the list first when swapping waves. If nothing new activates, the list, count
    /// and cached flags all stay as they were.
    /// </summary>
    void SetupActiveObjectives()
    {
        if (m_pObjectiveTree.GetActiveObjectives(ref m_pActiveObjectives))
        {
            m_nNumActivatedObjectives = m_pActiveObjectives.Count;            

            if (m_pActiveObjectives.Count > 0)
            {
                ZEventSystem.Raise(new ObjectiveUpdateHUDEvent());
            }

            m_bIsAnyActiveObjectiveDropper = CalcIsAnyActiveObjectiveDropper();
            m_bIsAnyActiveObjectivePaint = CalcIsAnyActiveObjectiveOfType(Objective.Types.Paint);
            m_bIsAnyActiveObjectiveMatchingPieceType = CalcIsAnyActiveObjectiveMatchingPieceType();
            m_bIsAnyActiveObjectiveBoardReveal = CalcIsAnyActiveObjectiveOfType(Objective.Types.BoardRevealAny);
            m_bIsAnyActiveObjectiveSquirrel = CalcIsAnyActiveObjectiveOfType(Objective.Types.EvilWall);
            m_bIsAnyActiveObjectiveDigging = CalcIsAnyActiveObjectiveOfType(Objective.Types.BoardDiggingAny);
            m_bIsAnyActiveObjectiveNormanLight = CalcIsAnyActiveObjectiveOfType(Objective.Types.NormanLight);
            m_bIsAnyActiveObjectiveCase = CalcIsAnyActiveObjectiveOfType(Objective.Types.Case);
        }
    }

    /// <summary>
    /// Acts only when the current wave has just finished and no wave change is already under way or
    /// completed; otherwise it returns quietly. Example: with three waves and the first done, the
    /// tree reports 2 remaining, so the next-wave flag is set; when the last wave is done it
    /// reports 0 and the level completes at once.
    /// </summary>
    void UpdateActiveObjectives()
    {
        if (AreAllActiveObjectivesComplete() && m_eState != States.Complete && !m_ShouldShowNextWave && !m_PendingChange)
        {
            m_NumWavesRemaining = m_pObjectiveTree.GetNumWavesRemaining();

            if (m_NumWavesRemaining == 0)
            {
                m_eState = States.Complete;
                SetupActiveObjectives(); // Need to re-check any active objectives
                ZEventSystem.Raise(new WaveObjectiveCompleteUpdateHUDEvent());
                return;
            }
            else
            {
                m_ShouldShowNextWave = true;
            }
        }
    }

    /// <summary>
    /// Used only at initialisation: the list animates in at the start only if the first objectives
    /// include one of these kinds.
    /// </summary>
    bool ShouldObjectivesAnimatePostInit()
    {
        if(m_bIsAnyActiveObjectiveDropper 
            || m_bIsAnyActiveObjectivePaint 
            || m_bIsAnyActiveObjectiveMatchingPieceType
            || m_bIsAnyActiveObjectiveBoardReveal
            || m_bIsAnyActiveObjectiveSquirrel
            || m_bIsAnyActiveObjectiveDigging
            || m_bIsAnyActiveObjectiveNormanLight
            || m_bIsAnyActiveObjectiveCase)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finishes a wave change by dropping the old wave and letting the tree activate the next.
    /// Clearing the pending flag then lets UpdateActiveObjectives watch for the end of this wave.
    /// </summary>
    void OnObjectivesAnimatedOut()
    {
        m_pActiveObjectives.Clear();
        SetupActiveObjectives();
        m_PendingChange = false;
        ZEventSystem.Raise(new AnimateObjectiveList(true));
    }

    /// <summary>
    /// Scans the live active list, so it can differ from the cached flags between loads.
    /// </summary>
    public bool CalcIsAnyActiveObjectiveOfType(Objective.Types eType)
    {
        int nNumActiveObjectives = NumActiveObjectives;

        for (int nIndex = 0; nIndex < nNumActiveObjectives; ++nIndex)
        {
            Objective pObjective = GetActiveObjectiveByIndex(nIndex);

            if (pObjective.ObjectiveType == eType)
                return true;
        }

        return false;
    }

    public bool CalcIsAnyActiveObjectiveDropper()
    {
        int nNumActiveObjectives = NumActiveObjectives;

        for (int nIndex = 0; nIndex < nNumActiveObjectives; ++nIndex)
        {
            Objective pObjective = GetActiveObjectiveByIndex(nIndex);

            if (pObjective.IsAnyDropperType())
                return true;
        }

        return false;
    }

    public bool CalcIsAnyActiveObjectiveMatchingPieceType()
    {
        int nNumActiveObjectives = NumActiveObjectives;

        for (int nIndex = 0; nIndex < nNumActiveObjectives; ++nIndex)
        {
            Objective pObjective = GetActiveObjectiveByIndex(nIndex);

            if (pObjective.IsAnyMatchingPieceType())
                return true;
        }

        return false;
    }

    /// <summary>
    /// True while some active objective of exactly this type is still unfinished.
    /// </summary>
    public bool CalcIsAnyActiveObjectiveMatchingPieceTypeIncomplete(Objective.Types type)
    {
        int nNumActiveObjectives = NumActiveObjectives;

        for (int nIndex = 0; nIndex < nNumActiveObjectives; ++nIndex)
        {
            Objective pObjective = GetActiveObjectiveByIndex(nIndex);

            if (pObjective != null && pObjective.ObjectiveType == type && !pObjective.IsComplete)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Counts the tracker under its type, lets every active objective see it, and collects at once
    /// for OnCreate trackers. The type's integer value indexes the per-type count array.
    /// </summary>
    public void ObjectiveTrackerCreated(ObjectiveTracker pTracker)
    {
        ++m_aObjectiveRefCounts[(int)pTracker.m_Type];

        for (int i = 0; i < m_pActiveObjectives.Count; i++)
            m_pActiveObjectives[i].ObjectiveTrackerCreated(pTracker);

        if (pTracker.m_CollectTime == ObjectiveTracker.CollectTime.OnCreate)
            Collect(pTracker);
    }

    /// <summary>
    /// Called at most once per tracker, from PreDestroy. The type count drops here, and
    /// ObjectiveTrackerDestroyed later skips its own decrement for this tracker.
    /// </summary>
    public void ObjectiveTrackerPreDestroyed(ObjectiveTracker pTracker, PuzzlePiece puzzlePiece)
    {
        --m_aObjectiveRefCounts[(int)pTracker.m_Type];

        // If this objective tracker won't be collected by the workflow below, we don't want to mark the puzzle
        // piece for objective collect until we HAVE determined that we will collect it. Otherwise we accidentally
        // blow up lots of extra meteor pieces that are left on the board as an illusion to the player.
        if (!pTracker.BlockCollect)
        {
            // Clock trackers are sent to the HUD even when no active objective will take them.
            if (WillCollect(pTracker) ||
                pTracker.m_Type == Objective.Types.Clock)
            {
                // A piece already dying by dropperCollect keeps that mode.
                if ((null != puzzlePiece) && (puzzlePiece.m_DieMode != PuzzlePiece.eDieModes.dropperCollect))
                    puzzlePiece.m_DieMode = PuzzlePiece.eDieModes.hudObjective;
            }
        }

        if (!pTracker.BlockCollect)
        {
            // We need to ensure the pieces are shot up to the HUD before we have our "UpdateProgressHUD" call below. Hence the puzzlePiece.m_DieMode up above...
            if (pTracker.m_CollectTime == ObjectiveTracker.CollectTime.OnPreDestroy)
                Collect(pTracker);
            else
                AddPendingCollect(pTracker);
            CheckForProgress();
        }
    }

    /// <summary>
    /// True if any active objective would take this tracker; used to choose the piece's die mode
    /// before collecting.
    /// </summary>
    bool WillCollect(ObjectiveTracker pTracker)
    {
        for (int nIndex = 0; nIndex < m_pActiveObjectives.Count; ++nIndex)
        {
            if (m_pActiveObjectives[nIndex].WillCollect(pTracker))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Number of live trackers of a type: raised on registration and lowered once, at pre-destroy
    /// or destroy.
    /// </summary>
    public int GetObjectiveRefCount(Objective.Types eType)
    {
        return m_aObjectiveRefCounts[(int)eType];
    }

    /// <summary>
    /// Lowers the count only if PreDestroy has not already done so. Passing bBlockCollect true, as
    /// a tracker does when it changes type, unregisters it without collecting; Collect still skips
    /// any tracker that PreDestroy blocked.
    /// </summary>
    public void ObjectiveTrackerDestroyed(ObjectiveTracker pTracker, bool bBlockCollect = false)
    {
        if (!pTracker.WasPreDestroyCalled)
            --m_aObjectiveRefCounts[(int)pTracker.m_Type];

        if (!bBlockCollect && pTracker.m_CollectTime == ObjectiveTracker.CollectTime.OnDestroy)
            Collect(pTracker);
    }

    /// <summary>
    /// Ignores trackers whose collect time is anything other than ManualCollect.
    /// </summary>
    public void ManuallyCollectObjectiveTracker(ObjectiveTracker tracker, bool updateHud)
    {
        if (tracker.m_CollectTime == ObjectiveTracker.CollectTime.ManualCollect)
        {
            ManuallyCollect(tracker, updateHud);
        }
    }

    /// <summary>
    /// Returns null for an index past the end of the list.
    /// </summary>
    public Objective GetActiveObjectiveByIndex(int nIndex)
    {
        if (nIndex < m_pActiveObjectives.Count)
            return m_pActiveObjectives[nIndex];

        return null;
    }

    /// <summary>
    /// Zero for a level without waves.
    /// </summary>
    public int GetObjectiveWaveCount()
    {
        return m_pObjectiveTree.GetNumWaves();
    }

    /// <summary>
    /// Counts from the first wave that still holds an unfinished objective.
    /// </summary>
    public int GetRemainingWaveCount()
    {
        return m_pObjectiveTree.GetNumWavesRemaining();
    }

    /// <summary>
    /// Returns the first active objective of that type, or null.
    /// </summary>
    public Objective GetActiveObjectiveByType(Objective.Types type)
    {
        for (int i = 0; i < m_pActiveObjectives.Count; ++i)
        {
            if (m_pActiveObjectives[i].ObjectiveType == type)
            {
                return m_pActiveObjectives[i];
            }
        }

        return null;
    }

    /// <summary>
    /// True if any active objective wants another piece of this set, given the on-board limit.
    /// </summary>
    public bool ExternalRespawner_ShouldRespawnPieceSetID(string sPieceSetID, int nOnBoardLimit)
    {
        int nNumActiveObjectives = m_pActiveObjectives.Count;

        for (int nIndex = 0; nIndex < nNumActiveObjectives; ++nIndex)
        {
            Objective pObjective = m_pActiveObjectives[nIndex];
            if (pObjective.ShouldRespawnPieceSetID(sPieceSetID, nOnBoardLimit))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Accepts the spot if any objective approves it. Objectives set bIsAnyTargetForPiece when they
    /// care about this piece set, so the spot is refused only when some objective cares but none
    /// approves; when no objective cares, any spot is accepted.
    /// </summary>
    public bool IsValidRespawnBoardSpot(BoardSpot pBoardSpot, string sPieceSetID)
    {
        bool bIsAnyTargetForPiece = false;

        int nNumActiveObjectives = m_pActiveObjectives.Count;

        for (int nIndex = 0; nIndex < nNumActiveObjectives; ++nIndex)
        {
            Objective pObjective = m_pActiveObjectives[nIndex];
            if (pObjective.IsValidRespawnBoardSpot(pBoardSpot, sPieceSetID, ref bIsAnyTargetForPiece))
                return true;
        }

        if (bIsAnyTargetForPiece) // Only return false if there was an objective that had matching piece ids, but didn't like the board spot.
            return false;

        return true;
    }

    /// <summary>
    /// Gathers the distinct types of active objectives among Climber, the six MatchingType kinds
    /// and Clock. Listed types break out of the switch and reach Add; all other types continue to
    /// the next objective.
    /// </summary>
    public HashSet<Objective.Types> GetActiveMatchingPieceObjectiveTypeSet()
    {
        HashSet<Objective.Types> rSet = new HashSet<Objective.Types>();

        int nNumActiveObjectives = NumActiveObjectives;

        for (int nIndex = 0; nIndex < nNumActiveObjectives; ++nIndex)
        {
            Objective pObjective = GetActiveObjectiveByIndex(nIndex);

            switch (pObjective.ObjectiveType)
            {
                case Objective.Types.Climber:
                case Objective.Types.MatchingTypeP1:
                case Objective.Types.MatchingTypeP2:
                case Objective.Types.MatchingTypeP3:
                case Objective.Types.MatchingTypeP4:
                case Objective.Types.MatchingTypeP5:
                case Objective.Types.MatchingTypeP6:
                case Objective.Types.Clock:
                    break;

                default:
                    continue;
            }



            rSet.Add(pObjective.ObjectiveType);
        }

        return rSet;
    }

    /// <summary>
    /// Both outputs are reset first, then summed over every leaf in the tree, including waves not
    /// yet active.
    /// </summary>
    public void CalcTotalObjectiveCounts(ref int nTotal, ref int nRemaining)
    {
        nTotal = 0;
        nRemaining = 0;

        m_pObjectiveTree.AddObjectiveCounts(ref nTotal, ref nRemaining);
    }

    /// <summary>
    /// True only when every leaf, active or not, has at most count remaining.
    /// </summary>
    public bool AreIndividualObjectivesClose(int count)
    {
        return m_pObjectiveTree.IsInvidualObjectiveClose(count);
    }

    /// <summary>
    /// Returns a new list holding every leaf in tree order.
    /// </summary>
    public List<Objective> CalcAllLeafObjectives()
    {
        List<Objective> rLeafObjectives = new List<Objective>();
        m_pObjectiveTree.PopulateLeafObjectives(ref rLeafObjectives);
        return rLeafObjectives;
    }

    /// <summary>
    /// True when every active objective would be complete once its pending collects land; an empty
    /// list gives true.
    /// </summary>
    public bool WillCompleteActiveObjectivesAfterPending()
    {
        for (int nIndex = 0; nIndex < m_pActiveObjectives.Count; ++nIndex)
        {
            if (!m_pActiveObjectives[nIndex].IsCompleteAfterPending)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Hooks PerformNextMoveOperation into the operation's perform delegate; each call adds another
    /// subscription.
    /// </summary>
    public void AttachNextMoveOperation(PuzzleNextMoveOperation pNextMoveOperation)
    {
        pNextMoveOperation.m_pDelegatePerform += PerformNextMoveOperation;
    }

    void PerformNextMoveOperation(PuzzleNextMoveOperation pNextMoveOperation)
    {
        // The first test passes only when the last load held every objective in the tree. Example:
        // a Parallel tree of 3 leaves gives 3 == 3, but the second wave of a two-wave Series with
        // one leaf per wave gives 1 != 2.
        if (NumTotalObjectives == m_nNumActivatedObjectives && WillCompleteActiveObjectivesAfterPending())
        {
            for (int nIndex = 0; nIndex < m_pActiveObjectives.Count; ++nIndex)
            {
                m_pActiveObjectives[nIndex].HavePendingHoldNextMoveOperation(pNextMoveOperation);
            }
        }
    }

    /// <summary>
    /// Each progress event's score change goes straight to Score objectives.
    /// </summary>
    void OnPuzzleProgressEvent( PuzzleProgressEvent e )
    {
        // Scores for individual moves should be collected from the HUD. Not in a drip...
        CollectScore(e.scoreChange);
    }
    #endregion // Private_Common
    #region Private_Debug
    /// <summary>
    /// Marks every objective in the current wave complete through each objective's debug hook.
    /// </summary>
    public void Debug_CompleteCurrentWave()
    {
        for (int i = 0; i < m_pActiveObjectives.Count; ++i)
        {
            m_pActiveObjectives[i].Debug_SetComplete();
        }
    }
    #endregion // Private_Debug

    #region Private_Data
    /// <summary>
    /// Null until Setup succeeds; HasObjectives tests it.
    /// </summary>
    private ObjectiveTree m_pObjectiveTree = null;
    /// <summary>
    /// Objectives of the current wave, filled by SetupActiveObjectives and cleared when the wave
    /// changes or the manager is disabled.
    /// </summary>
    private List<Objective> m_pActiveObjectives = new List<Objective>();
    /// <summary>
    /// Live tracker count per objective type, indexed by the type's integer value.
    /// </summary>
    private int[] m_aObjectiveRefCounts = new int[31];
    private States m_eState = States.Uninitialized;
    private bool m_bIsAnyActiveObjectiveDropper = false;
    private bool m_bIsAnyActiveObjectivePaint = false;
    private bool m_bIsAnyActiveObjectiveMatchingPieceType = false;
    private bool m_bIsAnyActiveObjectiveBoardReveal = false;
    private bool m_bIsAnyActiveObjectiveDigging = false;
    private bool m_bIsAnyActiveObjectiveSquirrel = false;
    private bool m_bIsAnyActiveObjectiveNormanLight = false;
    private bool m_bIsAnyActiveObjectiveCase = false;
    /// <summary>
    /// Size of the active list after the last successful load, compared with NumTotalObjectives in
    /// PerformNextMoveOperation.
    /// </summary>
    private int m_nNumActivatedObjectives = 0;
    /// <summary>
    /// Starts at the tree's wave count and is refreshed only when a wave finishes.
    /// </summary>
    private int m_NumWavesRemaining;
    /// <summary>
    /// Set when a wave finishes with more to come; cleared when CheckProgressPostCascade starts the
    /// out animation.
    /// </summary>
    private bool m_ShouldShowNextWave = false;
    /// <summary>
    /// True from the start of the out animation until the next wave is loaded.
    /// </summary>
    private bool m_PendingChange = false;

    enum States
    {
        Uninitialized,
        Initialized,
        Complete,
    }

    ZEventBank m_pEventBank;
    #endregion // Private_Data
}
