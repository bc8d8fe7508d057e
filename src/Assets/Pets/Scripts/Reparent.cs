/*
 * On Start, optionally lifts this object to its grandparent; a null grandparent makes it a root
 * object.
 */
using UnityEngine;

public class Reparent : MonoBehaviour {

	public bool m_MoveUpOneLevel;

	// Use this for initialization
	void Start () {
		if (m_MoveUpOneLevel && transform.parent != null)
			transform.parent = transform.parent.parent;
	}

}
