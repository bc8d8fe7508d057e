using UnityEngine;
using System.Collections.Generic;

public class ViperState {   // Holds the state of a viper at any given time
    private List<ViperObject> m_Body;        // Body of the viper
    private ViperObject m_Head;         // Head of the viper
    private CRPair.eRelatives m_DirectionFacing;    // The direction the head is pointed at

    public ViperState(List<ViperObject> body, ViperObject head, CRPair.eRelatives directionFacing)  // Constructor
    {
        // Copies the list so later changes to the caller's list don't alter this state. The
        // ViperObjects themselves are shared, so positions are read live at query time.
        m_Body = new List<ViperObject>(body);
        m_Head = head;
        m_DirectionFacing = directionFacing;
    }

    public List<CRPair> GetBodyPositions() // Gets all positions of body (non-head)
    {
        List<CRPair> result = new List<CRPair>();
        for (int i = 0; i < m_Body.Count; ++i)
        {
            result.Add(m_Body[i].BoardSpot.coordinates);
        }

        return result;
    }

    public CRPair GetHeadPosition()    // Gets the position of the full viper's Head
    {
        return m_Head.BoardSpot.coordinates;
    }

    public CRPair.eRelatives GetDirectionFacing()    // Get the direction the head is pointed at
    {
        return m_DirectionFacing;
    }

    /// <summary>
    /// Facing, head and body must all match, and body positions must match in order.
    /// </summary>
    public bool IsEqualTo(ViperState rhs) {
        if(GetDirectionFacing() != rhs.GetDirectionFacing()) {
            return false;
        }

        if(GetHeadPosition() != rhs.GetHeadPosition()) {
            return false;
        }

        List<CRPair> bodyLhs = GetBodyPositions();
        List<CRPair> bodyRhs = rhs.GetBodyPositions();

        if(bodyLhs == null || bodyRhs == null || bodyLhs.Count != bodyRhs.Count) {
            return false;
        }

        for(int i = 0; i < bodyLhs.Count; ++i) {
            if(bodyLhs[i] != bodyRhs[i]) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Hashes only head and facing. States that compare equal always share both, so this stays
    /// consistent with Equals.
    /// </summary>
    public override int GetHashCode() {
        return m_Head.BoardSpot.coordinates.GetHashCode() ^ m_DirectionFacing.GetHashCode();
    }

    public override bool Equals(object obj) {
        if(obj == null) {
            return false;
        }

        ViperState viperState = obj as ViperState;

        if(viperState == null) {
            return false;
        }

        if(ReferenceEquals(this, viperState)) {
            return true;
        }

        return IsEqualTo(viperState);
    }
}
