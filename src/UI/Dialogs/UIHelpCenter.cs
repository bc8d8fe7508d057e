/*
 * Help center dialog whose how-to-play button opens that popup at high priority and plays a button
 * sound. Multi-finger touches are ignored.
 */
using leash.core.subsystems;
using Assets.Pets.Scripts;
using leash.game.ui;
using UnityEngine;

public class UIHelpCenter : UILeashDialog 
{
    public GameObject m_HowToPlayPrefab;

    public void HowToPlay()
    {
        if ( Input.touchCount > 1 )
        {
            return;
        }

        Singleton<UIPopupManager>.Instance.CreateHighPriorityPopup(UIDialogType.HowToPlay);
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX( "ui_button_press", SFXFlags.None );
    }
}
