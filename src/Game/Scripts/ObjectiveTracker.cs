/*
 * Reports the life of its game object to the objective manager: it registers on Awake, reports
 * pre-destruction and destruction, and can be collected by hand, with m_CollectTime choosing which
 * of these moments collects it. Trackers for matching pieces wait for SetupForPieceType to learn
 * their type before registering. A tracker can also hold a next-move operation until its object is
 * destroyed.
 */
using UnityEngine;

public class ObjectiveTracker : MonoBehaviour
{
    #region Inspector_Members
    /// <summary>
    /// Picks which manager call collects this tracker: registration, PreDestroy, OnDestroy or
    /// ManuallyCollect.
    /// </summary>
    public enum CollectTime
    {
        OnDestroy,
        OnCreate,
        OnPreDestroy,
        ManualCollect,
    }

    public Objective.Types m_Type;
    public CollectTime m_CollectTime;
    public bool m_AssignMatchingTypeOnPieceTypeSetup = false;           // If true, the type is assigned in "SetupForPieceType".
    public PuzzleNextMoveOperation m_pHoldNextMoveOperation;
    #endregion // Inspector_Members

    public bool WasPreDestroyCalled { get; private set; }
    public bool BlockCollect { get; private set; }

    #region Lifetime

    void Awake()
    {
        BlockCollect = false;

        if (ObjectiveManager.HasObjectives && !m_AssignMatchingTypeOnPieceTypeSetup)
        {
            m_bRegisteredWithManager = true;
            ObjectiveManager.get.ObjectiveTrackerCreated(this);
        }
    }

    /// <summary>
    /// Reports only once. Burned, replaced and climberExited destructions set BlockCollect, so the
    /// manager lowers the count without collecting the tracker.
    /// </summary>
    public void PreDestroy(PuzzlePieceDestroyed.types eDestroyReason = PuzzlePieceDestroyed.types.normal, PuzzlePiece puzzlePiece = null)
    {
        if (ObjectiveManager.HasObjectives && !WasPreDestroyCalled)
        {
            switch (eDestroyReason)
            {
                case PuzzlePieceDestroyed.types.burned:
                case PuzzlePieceDestroyed.types.replaced:
                case PuzzlePieceDestroyed.types.climberExited:
                    BlockCollect = true;
                    break;
            }

            WasPreDestroyCalled = true;
            ObjectiveManager.get.ObjectiveTrackerPreDestroyed(this, puzzlePiece);
        }
    }

    void OnDestroy()
    {
        if (ObjectiveManager.HasObjectives)
            ObjectiveManager.get.ObjectiveTrackerDestroyed(this);

        // The hold is released even when no manager exists.
        TryReleaseHoldNextMoveOperation();
    }


    void TryReleaseHoldNextMoveOperation()
    {
        if (m_pHoldNextMoveOperation != null)
        {
            m_pHoldNextMoveOperation.RemoveHold();
            m_pHoldNextMoveOperation = null;
        }
    }

    /// <summary>
    /// Holds at most one operation; later calls are ignored until the hold is released on destroy.
    /// </summary>
    public void HoldNextMoveOperation(PuzzleNextMoveOperation pHoldNextMoveOperation)
    {
        if (m_pHoldNextMoveOperation != null)
            return;

        m_pHoldNextMoveOperation = pHoldNextMoveOperation;
        m_pHoldNextMoveOperation.AddHold();
    }

    /// <summary>
    /// Registers under a type derived from the piece. Any earlier registration is undone without
    /// collecting, then the type becomes the piece type's value plus 11, so piece type 0 gives
    /// objective type 11.
    /// </summary>
    public void SetupForPieceType(PuzzlePiece.eMatchingPieceType eType)
    {
        bool bIsNeedsSetup = m_AssignMatchingTypeOnPieceTypeSetup;
        if (!bIsNeedsSetup)
            return;


        if (m_bRegisteredWithManager)
        {
            bool bBlockCollect = true;
            ObjectiveManager.get.ObjectiveTrackerDestroyed(this, bBlockCollect);
        }

        m_Type = (Objective.Types)(11 + (int)eType);
        m_bRegisteredWithManager = true;
        ObjectiveManager.get.ObjectiveTrackerCreated(this);
    }

    public void ManuallyCollect(bool updateHud = false)
    {
        if (ObjectiveManager.HasObjectives)
        {
            if (!BlockCollect)
            {
                ObjectiveManager.get.ManuallyCollectObjectiveTracker(this, updateHud);
            }
        }
    }

    #endregion // Lifetime

    #region Private_Data
    private bool m_bRegisteredWithManager;
    #endregion // Private_Data
}
