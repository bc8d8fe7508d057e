/*
 * Info dialog whose buttons open the About popup and the usage-sharing popup at high priority.
 * Each button ignores multi-finger touches and plays a button sound.
 */
using leash.core.subsystems;
using Assets.Pets.Scripts;
using leash.core.localization.ui;
using leash.game.ui;
using UnityEngine;

public class UIInfoAbout : UILeashDialog 
{
    public string EnableUsageSharingKey;
    public string DisableUsageSharingKey;

    public TMPro_LocalizedLabel m_UsageSharingLabel;

    public void About()
    {
        if ( Input.touchCount > 1 )
        {
            return;
        }
        
        Singleton<UIPopupManager>.Instance.CreateHighPriorityPopup(UIDialogType.About);
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX( "ui_button_press", SFXFlags.None );
    }

    public void DisableUsageSharing()
    {
        if ( Input.touchCount > 1 )
        {
            return;
        }
        Singleton<UIPopupManager>.Instance.CreateHighPriorityPopup(UIDialogType.DisableUsageSharing);
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX( "ui_button_press", SFXFlags.None );
    }

    void OnEnable()
    {
        // Re-read on each enable. With telemetry on, which is the default when unset, the label
        // offers disabling, and otherwise it offers enabling.
        bool telemetryEnabled = zCurrentUser.instance.getBool( "TelemetryEnabled", true, UserDataStore.LocalAndServer );
        m_UsageSharingLabel.SetBuiltInString(telemetryEnabled ? DisableUsageSharingKey : EnableUsageSharingKey);
    }
}
