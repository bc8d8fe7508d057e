/*
 * Destroys its own GameObject when the animator reports "PuzzleToastFinished". The listener is
 * registered on enable and removed on disable, so a disabled toast ignores that event.
 */
using UnityEngine;

public class UIPuzzleToast : MonoBehaviour
{
    private ZEventBank m_EventBank;

    private void OnEnable()
    {
        m_EventBank = new ZEventBank( 
            ZEventBank.Listener<AnimatorEvent>(new ZEventSystem.EventDelegate<AnimatorEvent>(OnAnimatorEvent)) );
    }

    private void OnAnimatorEvent(AnimatorEvent e)
    {
        switch (e.animatorEvent)
        {
            case "PuzzleToastFinished": { PuzzleToastFinished(); break; }
        }
    }

    public void PuzzleToastFinished()
    {
        ZDestroy.Destroy(gameObject);
    }

    private void OnDisable()
    {
        m_EventBank.RemoveAll();
    }
}
