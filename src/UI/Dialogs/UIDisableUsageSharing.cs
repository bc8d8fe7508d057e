/*
 * Confirmation dialog for usage sharing. It shows the labels for the action the toggle will
 * perform, flips telemetry through the analytics subsystem, then closes with a button sound.
 */
using UnityEngine;

using leash.core.subsystems;
using Assets.Pets.Scripts;
using leash.game.analytics;
using leash.game.ui;

public class UIDisableUsageSharing : UILeashDialog 
{
    public GameObject EnableLabels;
    public GameObject DisableLabels;

    public override void InitializeDialog()
    {
        base.InitializeDialog();

        // Telemetry counts as enabled when the flag is unset. Enabled shows DisableLabels, and
        // disabled shows EnableLabels.
        bool telemetryEnabled = zCurrentUser.instance.getBool( "TelemetryEnabled", true, UserDataStore.LocalAndServer );
        if ( EnableLabels != null )
        {
            EnableLabels.SetActive( !telemetryEnabled );
        }

        if ( DisableLabels != null )
        {
            DisableLabels.SetActive( telemetryEnabled );
        }
    }
    
    public void ToggleTelemetry()
    {
        // Touches with more than one finger are ignored, as in Cancel.
        if ( Input.touchCount > 1 )
        {
            return;
        }

        SubsystemContainerSingleton<GameSystems>.Get<IAnalytics>().ToggleTelemetry();

        CancelDialog();
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX( "ui_button_press", SFXFlags.None );
    }

    public void Cancel()
    {
        if ( Input.touchCount > 1 )
        {
            return;
        }

        CancelDialog();
        SubsystemContainerSingleton<GameSystems>.Get<IAudioManager>().PlaySFX( "ui_button_press", SFXFlags.None );
    }
}
