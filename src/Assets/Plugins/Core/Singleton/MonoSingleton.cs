/*
 * Keeps one cached instance per closed type MonoSingleton<T>, because C# gives each closed generic
 * type its own static fields. A lookup first uses the cache. Failing that, it takes the first
 * constructor-registered object that is a T and has a parent transform, and then falls back to
 * FindObjectOfType. Awake overwrites the cache with the object itself and OnDestroy clears it.
 * HasInstance probes without asserting, while Instance asserts when nothing is found.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using leash.core.behaviour;
using leash.core.logging;

public abstract class MonoSingleton<T> : BaseBehaviour where T : MonoBehaviour
{
	/// <summary>
	/// Constructors run before Awake, so registering here lets GetInstance find an object that
	/// Awake has not yet cached.
	/// </summary>
	protected MonoSingleton(LogGroup group, string scope) : base(group, scope)
	{
	    if(s_InstancesFromConstructor == null)
	    {
	        s_InstancesFromConstructor = new List<MonoBehaviour>();
	    }
	    
	    s_InstancesFromConstructor.Add(this);
	}

	static MonoSingleton() {}

    public static bool HasInstance
    {
		get
		{
			return GetInstance(false) != null;
		}
	}

	public static T Instance
    {
		get
		{
			return GetInstance(true);
		}
	}

    private static T GetInstance(bool assertOnError)
    {
		Type type = typeof(T);

        // Look for existing instance
		if (s_Instance == null)
		{
		    s_Instance = GetInstanceFromConstructor();

		    if (s_Instance == null)
		    {
                s_Instance = (T)FindObjectOfType(type);

		        if (s_Instance == null)
		        {
					// The condition is !assertOnError, so it holds for HasInstance and fails only
					// when called from Instance.
					StaticLogEmitter.Assert(!assertOnError, LogGroups.Util, "Singleton", "GetInstance", "An instance of {0} needs to be added to the scene", typeof(T));
		        }
		    }
		}

		return s_Instance;
	}
	
	protected virtual void Awake()
	{
	    // Whatever the lookup cached is replaced; with two such objects, the one whose Awake runs
	    // last wins.
	    s_Instance = this as T;
	}

	private static T GetInstanceFromConstructor()
	{
	    if(s_InstancesFromConstructor == null)
	    {
	        return null;
	    }

	    for (int i = 0; i < s_InstancesFromConstructor.Count; i++)
	    {
	        // The "as T" cast skips entries of other types, and objects without a parent transform
	        // are passed over.
	        T t = s_InstancesFromConstructor[i] as T;
	        if (t != null && t.transform.parent != null)
	        {
	            // Dropping the whole list on the first match makes later lookups skip this step
	            // until a constructor creates a new list.
	            s_InstancesFromConstructor = null;
	            return t;
	        }
	    }

	    return null;
	}

	protected virtual void OnDestroy()
	{
		if (s_InstancesFromConstructor != null)
		{
			s_InstancesFromConstructor.Remove( this );
		}
		// The cache is cleared whichever instance is destroyed, so the next access searches again.
		s_Instance = null;
	}

	protected static T s_Instance;

	private static List<MonoBehaviour> s_InstancesFromConstructor;
}
