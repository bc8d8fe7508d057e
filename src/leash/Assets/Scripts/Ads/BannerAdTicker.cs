using leash.core.av;
using leash.core.subsystems;
using leash.core.logging;
using leash.core.lib;

/// <summary>
/// Describes the list of possible locations for Banner ad placements in the game.
/// The names of the locations match the geography of the corresponding prefabs
/// </summary>
public enum BannerAdLocation
{
    /// <summary>
    /// Banners intersecting with the Round Start Dialog
    /// </summary>
    ROUND_START_DIALOG,
    /// <summary>
    /// Banners intersecting with the Round End Dialog
    /// </summary>
    ROUND_END_DIALOG,
    /// <summary>
    /// Banners intersecting with the Game Quit Confirmation Dialog
    /// </summary>
    GAME_QUIT_CONFIRMATION_DIALOG,
    /// <summary>
    /// Banners intersecting with the Message Center Dialog
    /// </summary>
    MESSAGE_CENTER_DIALOG,
    /// <summary>
    /// Banners intersecting with the Out of Energy Dialog
    /// </summary>
    OUT_OF_ENERGY_DIALOG,
    /// <summary>
    /// Banners intersecting with the Energy Dialog
    /// </summary>
    ENERGY_DIALOG,
    /// <summary>
    /// Banners intersecting with the Gate Dialog
    /// </summary>
    GATE_DIALOG,
    /// <summary>
    /// Banners intersecting with the Transactions Dialog
    /// </summary>
    TRANSACTIONS_DIALOG
}
