using UnityEngine;

/// <summary>
/// AudioItem sub item types.
/// </summary>
public enum AudioSubItemType
{
	/// <summary>
	/// Clip is 0 and the default, Item is 1. Reordering changes stored values.
	/// </summary>
	Clip,
	Item,
}
