using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registry of all created singletons.
/// </summary>
public static class Singleton
{
    /// <summary>
    /// Holds every instance created through Singleton&lt;T&gt;.Instance.
    /// </summary>
    private static HashSet<ISingleton> s_Singletons = new HashSet<ISingleton>();

    public static void RegisterSingleton( ISingleton singleton )
    {
        s_Singletons.Add( singleton );
    }

    public static void DestroySingletons()
    {
        // No singleton may be created during this loop; adding to the set while it is enumerated
        // throws.
        foreach ( ISingleton singleton in s_Singletons )
        {
            singleton.DestroySingleton();
        }

        s_Singletons.Clear();

        // Important: Allocate a new list instead of using Clear() on the existing
        // to guarantee that we deterministically release memory.
        s_Singletons = new HashSet<ISingleton>();
    }

    public static List<ISingleton> AllSingletons()
    {
        // Returns a copy, so callers can iterate while singletons register or get destroyed.
        return new List<ISingleton>(s_Singletons);
    }
}

/// <summary>
/// Abstract generic base class for singleton classes.
/// </summary>
public abstract class Singleton<T> : ISingleton where T : Singleton<T>, new()
{
    protected static T s_Instance;

    protected Singleton() { }

    /// <summary>
    /// s_Instance is cleared here even when an override skips the base DestroySingleton.
    /// </summary>
    void ISingleton.DestroySingleton()
    {
        DestroySingleton();
        s_Instance = null;
    }

    /// <summary>
    /// The singleton instance, guaranteed to be lazy constructed.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (s_Instance == null)
            {
                // The instance is cached and registered before InitSingleton runs. A call to
                // Instance from InitSingleton therefore returns this same object instead of
                // recursing.
                s_Instance = new T();
                Singleton.RegisterSingleton( s_Instance );
                s_Instance.InitSingleton();
            }
            
            return s_Instance;
        }
    }

    /// <summary>
    /// Helpful method that can be used from a static variable initializer to force the
    /// instance to be constructed there.
    /// </summary>
    /// <returns>
    /// The singleton's instance.
    /// </returns>
    public static T EnsureInstanceCreated()
    {
        // Forces creation, for example from a static field initializer.
        return Instance;
    }

    /// <summary>
    /// Override this method to initialize the singleton. It will only be called once.
    /// </summary>
    protected virtual void InitSingleton() { }

    /// <summary>
    /// Override this method to destroy the singleton.
    /// </summary>
    protected virtual void DestroySingleton()
    {
        s_Instance = null;
    }


    /// <summary>
    /// Checks if the singleton instance has been created.
    /// </summary>
    /// <returns>
    /// True if the singleton instance has been created.
    /// </returns>
    public static bool HasInstance()
    {
        // Reports only; it never creates the instance.
        return s_Instance != null;
    }
}
