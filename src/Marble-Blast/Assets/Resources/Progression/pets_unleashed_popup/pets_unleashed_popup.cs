/*
 * Plays the win sound and listens for the popup's animation state events. When
 * InGamePopupAnimationEnd arrives, it raises WinFlowControlEndEvent so the win flow can continue
 * and then destroys its own object. Initialize must be called to register the listener, and
 * OnDestroy removes it again.
 */
using Assets.Pets.Scripts;
using leash.core;
using leash.core.behaviour;
using leash.core.subsystems;
using leash.game.winflowcontrol;

using UnityEngine;

public class UIPetsUnleashedPopup : BaseBehaviour
{
    private ZEventBank m_EventBank = null;

    private UIPetsUnleashedPopup() : base(leash.core.logging.LogGroups.UI, "UIPetsUnleashedPopup")
    { }

    public void Initialize()
    {
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<MecanimTracker.MecanimStateEvent>(OnMecanimStateEvent)
            );

        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX("sfx_win");
    }

    /// <summary>
    /// Every state other than the popup animation end is ignored.
    /// </summary>
    void OnMecanimStateEvent(MecanimTracker.MecanimStateEvent e)
    {
        MecanimTracker.StateEvents stateEvent = e.m_StateEvent;
        switch (stateEvent)
        {
            case MecanimTracker.StateEvents.InGamePopupAnimationEnd:
                CleanUpAndDestroy();
                break;
            default:
                break;
        }
    }

    void CleanUpAndDestroy()
    {
        ZEventSystem.Raise(new WinFlowControlEndEvent());

        if (gameObject != null)
        {
            GameObject.Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        if (m_EventBank != null)
        {
            m_EventBank.RemoveAll();
            m_EventBank = null;
        }
    }
}
