/*
 * Runs the win popup. Start shows the selected level's objective sprite and material when a sprite
 * is set, and plays the win voice line for the current puzzle character and the popup sound. It
 * also listens for Mecanim state events. When InGamePopupAnimationEnd arrives, the popup raises
 * WinFlowControlEndEvent and destroys itself, and OnDestroy then removes the listener.
 */
using Assets.Pets.Scripts;
using leash.core.behaviour;
using leash.core.config;
using leash.game;
using leash.core.localization.ui;
using leash.core.logging;
using leash.core.lifecycle;
using leash.core.subsystems;
using leash.game.progress;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using leash.game.winflowcontrol;

public class UIWinPopup : BaseBehaviour
{
    public Transform m_Objective;
    public Image m_IconAnchor;

    public string m_AnimateOut;

    private ZEventBank m_EventBank;

    private UIWinPopup()
        : base(LogGroups.UI, "UIWinPopup")
    { }

    // Use this for initialization
    void Start()
    {
        IGameManager gameManager = SubsystemContainerSingleton<GameSystems>.Get<IGameManager>();
        IAudioManager audioManager = SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>();
        SceneResourceInfo info = gameManager.SelectedLevelRuntime.SceneResources;
        // Without an objective sprite, the anchor keeps the image and material it already has.
        if (info.m_ObjectiveSprite != null)
        {
            m_IconAnchor.sprite = info.m_ObjectiveSprite;
            m_IconAnchor.material = info.m_ObjectiveSpriteMaterial;
        }

        if (audioManager != null)
        {
            // Passes the voice-line template together with the current character's name.
            audioManager.PlayLocalizedAudio("voe_[Character]_win", Puzzle.get.GetCharacter().ToString());
            audioManager.PlaySFX("ui_youWin_popup", SFXFlags.None);
        }

        m_EventBank = new ZEventBank(
            ZEventBank.Listener<MecanimTracker.MecanimStateEvent>(OnMecanimStateEvent));
    }

    private IEnumerator EarlyExitCR()
    {
        yield return new WaitForSeconds(0.25f);
    }

    private void OnMecanimStateEvent(MecanimTracker.MecanimStateEvent e)
    {
        MecanimTracker.StateEvents mecanimStateEnum = e.m_StateEvent;

        switch (mecanimStateEnum)
        {
            case MecanimTracker.StateEvents.InGamePopupAnimationEnd:
                CleanUpAndDestroy();
                break;

            default:
                // not our event
                return;
        }
    }

    private void CleanUpAndDestroy()
    {
        // The end event goes out before Destroy is requested. Unity destroys the object at the end
        // of the frame, after which OnDestroy drops the listener.
        ZEventSystem.Raise(new WinFlowControlEndEvent());
        if (gameObject != null)
        {
            Destroy(gameObject);
        }   
    }

    private void OnDestroy()
    {
        if (m_EventBank != null)
        {
            m_EventBank.RemoveAll();
            m_EventBank = null;
        }
    }
}
