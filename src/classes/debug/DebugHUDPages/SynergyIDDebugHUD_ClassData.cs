/*
 * Debug HUD page that writes the application's SynergyID into the top-left text area once every
 * DebugHUD.TicksPerSecond ticks; its enable and disable hooks do nothing.
 */
using leash.core.debug;
using UnityEngine;

/// <summary>
/// Displays SynergyID information
/// </summary>
class SynergyIDDebugHUD : IDebugHUD
{
    #region IDebugHUD Members

    public string Name
    {
        get { return "Synergy ID"; }
    }

    public int TicksBetweenUpdates
    {
        get { return DebugHUD.TicksPerSecond; }
    }

    public void UpdateHUD(DebugHUDData data)
    {
        data.TopLeft.AppendFormat("SynergyID: {0}", zApplication.synergyID);
    }

    public void OnHUDEnabled()
    {
    }

    public void OnHUDDisabled()
    {
    }

    #endregion
}
