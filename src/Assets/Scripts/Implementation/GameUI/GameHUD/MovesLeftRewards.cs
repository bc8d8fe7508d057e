/*
 * Drives the moves-left bonus animation from gameplay events: StartBonus when the moves-left
 * rewards phase begins, HitBonus for each reward event, and EndBonus once the doggy spawn
 * completes.
 */
using UnityEngine;

public class MovesLeftRewards : MonoBehaviour
{
    Animator m_Animator;
    ZEventBank m_EventBank;

    void OnEnable()
    {
        m_Animator = GetComponent<Animator>();
        // Without an Animator no listeners are registered, so the handlers never run against a
        // null animator.
        if (m_Animator != null)
        {
            m_EventBank = new ZEventBank(
            ZEventBank.Listener<MovesLeftRewardsEvent>(OnMovesLeftRewardsEvent),
            ZEventBank.Listener<PuzzlePresentationEvent>(OnPuzzlePresentationEvent)
            );
        }
    }

    void OnMovesLeftRewardsEvent(MovesLeftRewardsEvent e)
    {
        m_Animator.SetTrigger("HitBonus");
    }

    void OnPuzzlePresentationEvent(PuzzlePresentationEvent e)
    {
        switch (e.type)
        {
            case PuzzlePresentationEvent.types.MovesLeftRewardsBegin:
                m_Animator.SetTrigger("StartBonus");
                break;
            case PuzzlePresentationEvent.types.DoggySpawnComplete:
                m_Animator.SetTrigger("EndBonus");
                break;
        }
    }

    void OnDisable()
    {
        // The bank is null when OnEnable found no Animator.
        if (m_EventBank != null)
        {
            m_EventBank.RemoveAll();
        }
    }
}
