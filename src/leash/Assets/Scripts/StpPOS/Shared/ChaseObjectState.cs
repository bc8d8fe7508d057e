using UnityEngine;

/// <summary>
/// Inactive is zero, so a default value means spawnable.
/// </summary>
public enum ChaseObjectState
{
    /// <summary>
    /// Not active - spawnable
    /// </summary>
    Inactive = 0,
    
    /// <summary>
    /// In game, can be picked up
    /// </summary>
    Active,
    
    /// <summary>
    /// Can't be picked up
    /// </summary>
    Collected,
    
    /// <summary>
    /// Reached exit extents and won't spawn back in
    /// </summary>
    Expired
}
