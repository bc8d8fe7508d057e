/*
 * Tracks an acorn's state: it starts as Dropping and becomes ReadyForPickup when the drop event
 * fires.
 */
using UnityEngine;

public class Acorn : MonoBehaviour {
    public enum AcornState {Invalid = 0, Dropping, ReadyForPickup, PickedUp, Thrown}
    public AcornState m_AcornState;

    void Start() {        
        m_AcornState = AcornState.Dropping;
    }
        
	void Update () {
	
	}

    public void AcornDroppedEvent() {
        m_AcornState = AcornState.ReadyForPickup;
    }
}
