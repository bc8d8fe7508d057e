using System;
using System.Collections.Generic;

/// <summary>
/// Keeps sets of Unity objects clean: destroyed objects compare equal to null and are removed.
/// </summary>
public static class HashSetFix
{
	public static void RemoveItemsWhere<T>(HashSet<T> set, Predicate<T> match)
	{
		set.RemoveWhere(match);
	}

	/// <summary>
	/// Removes the set's destroyed (null) elements; true when any element is left.
	/// </summary>
	public static bool HasValidElementsAndFix<T>(this HashSet<T> set) where T : UnityEngine.Object
	{
		set.RemoveWhere(item => item == null);
		return set.Count > 0;
	}
}
