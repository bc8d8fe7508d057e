using UnityEngine;

/// <summary>
/// Single is value 0 and so the default for unset fields.
/// </summary>
public enum DooberBehavior
{
	/// <summary>
	/// One thing flying toward order
	/// </summary>
	Single,
	
	/// <summary>
	///  Particle cloud moving toward order
	/// </summary>
	Cluster
}
