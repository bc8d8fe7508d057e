/// <summary>
/// Interface for debug HUD panels.
/// </summary>
public interface IDebugHUD
{
    /// <summary>
    /// Read-only identifier the manager can show for this panel.
    /// </summary>
    string Name { get; } // name of panel
    
    /// <summary>
    /// This method will be called everytime that the Debug HUD updates.
    /// Classes implementing this interface should specifically check for debug HUD data them care about.
    /// </summary>
    void UpdateHUD(DebugHUDData data);
    /// <summary>
    /// Paired hooks; anything started in OnHUDEnabled should be undone in OnHUDDisabled.
    /// </summary>
    void OnHUDEnabled();
    void OnHUDDisabled();

    /// <summary>
    /// return 0 to always tick
    /// greater 0 to return 1 out of the number tick - controlled by the manager
    /// </summary>
    int TicksBetweenUpdates { get; }
}
