using UnityEngine;

public class ViperMoveOperation {    // Holds a single viper move and the direction that undoes it

    // Constructor
    public ViperMoveOperation(ViperMoveTypes moveType, CRPair.eRelatives moveDirection, CRPair.eRelatives undoMoveDirection) {
        m_MoveType = moveType;
        m_MoveDirection = moveDirection;
        m_UndoMoveDirection = undoMoveDirection;
    }

    public ViperMoveTypes m_MoveType { get; set; }
    public CRPair.eRelatives m_MoveDirection { get; set; }
    /// <summary>
    /// Kept beside the move so the move can be reversed from this record alone.
    /// </summary>
    public CRPair.eRelatives m_UndoMoveDirection { get; set; }
}
