/*
 * Passes the ball's animate-in-finished call on to Relationship.Instance, if one exists.
 */
using UnityEngine;

public class BallAnimationListener : MonoBehaviour {
    public void OnAnimateInFinished() {
        if(Relationship.Instance != null)
            Relationship.Instance.OnBallAnimateInFinished();
    }
}
