using UnityEngine;

/// <summary>
/// Create a parent holder type class for the key global singleton objects to 
/// parent under so that they persist across scene changes
/// </summary>
public class GlobalRoot : zSingleton<GlobalRoot>
{
    /// <summary>
    /// This replaces the base Awake and only calls InitializeSingleton.
    /// </summary>
    protected override void Awake()
    {
        InitializeSingleton();
    }

    public override string GetName()
    {
        return "GlobalRoot";
    }
}
