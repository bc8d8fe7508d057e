using UnityEngine;

/// <summary>
/// A class to control the bowl logic for Chloe's level
/// </summary>
public class Chloe_Bowl : MonoBehaviour
{
    //the animator controller for the bowl
    public Animator m_Animator;

    private ZEventBank m_EventBank;

    private void OnEnable()
    {
        // Listens only while enabled. OnDisable drops the bank.
        m_EventBank = new ZEventBank(ZEventBank.Listener<PuzzlePresentationEvent>(OnPuzzlePresentationEvent));
    }

    private void OnDisable()
    {
        m_EventBank.RemoveAll();
        m_EventBank = null;
    }
    
    private void OnPuzzlePresentationEvent(PuzzlePresentationEvent e)
    {
        switch (e.type)
        {
            // Only the end of the intro objective presentation is handled. "StartIntro" must match
            // a trigger on the bowl's animator.
            case PuzzlePresentationEvent.types.IntroObjectivePresentationFinish:
                //trigger the bowl transition to make moves
                m_Animator.SetTrigger("StartIntro");
                break;
        }
    }
}
