using UnityEngine;

/// <summary>
/// For singletons that must tear themselves down during cleanup.
/// </summary>
public interface ISingleton
{
    /// <summary> Asks a specific singleton to destroy itself while being cleaned up </summary>
    void DestroySingleton();
}
