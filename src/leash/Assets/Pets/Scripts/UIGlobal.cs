/*
 * Declares an internal flag telling whether an object is a singleton.
 */
using UnityEngine;

internal interface ISingletonMonoBehaviour
{
	bool isSingletonObject { get; }	
}
