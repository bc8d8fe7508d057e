/*
 * Each LateUpdate eases this object toward an assigned joint and keeps its world rotation at zero;
 * nothing moves until Setup provides a joint.
 */
using UnityEngine;

public class UIOrderTorsoFollow : MonoBehaviour
{
	private Transform m_FollowJoint;
	public float m_FollowSpeed = 1.6f;
	
	public void Setup( Transform tFollow )
	{
		m_FollowJoint = tFollow;
	}
	
	void LateUpdate()
	{
		if ( m_FollowJoint == null )
			return;
		
		// Closes a fraction deltaTime times speed of the gap each frame; at 60 fps and 1.6 that is
		// about 2.7%.
		Vector3 lerpedPosition = Vector3.Lerp( this.transform.position, m_FollowJoint.position, Time.deltaTime * m_FollowSpeed );
		
		this.transform.position = lerpedPosition;
		this.transform.eulerAngles = Vector3.zero;
	}
	
}
