/*
 * Spins the object about its Z axis. Each frame it adds degreesPerSecond times the frame time to
 * the Z Euler angle, so a negative value turns it the other way.
 */
using UnityEngine;

namespace leash.game.ui
{
	public class RotateZ : MonoBehaviour
	{
		[SerializeField]	               		float 			degreesPerSecond 	= 1f;
		private			   						Transform 		m_Transform;

		void Awake ()
		{
			m_Transform	=	transform;
		}

		void Update ()
		{
			Vector3	eulerAngles	=	m_Transform.eulerAngles;

			eulerAngles.z	               +=

			degreesPerSecond * Time.deltaTime;

			m_Transform.eulerAngles	=	eulerAngles;
		}
	}
}
