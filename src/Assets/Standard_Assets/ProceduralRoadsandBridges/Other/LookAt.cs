/*
 * Turns its object every frame, either to face a target transform or to point along a fixed
 * direction, depending on the chosen mode.
 */
using UnityEngine;

public class LookAt : MonoBehaviour 
{
	public LookAtType                   m_Type;
        public Transform                    m_Point;
        public Vector3                      m_Direction;

        public enum LookAtType
        {
            Point,
            Direction,
        }

        void Update()
        {
            switch (m_Type)
            {
                case LookAtType.Point:
                    transform.LookAt(m_Point);
                    break;
                case LookAtType.Direction:
                    // Uses world up as the up vector, so only the direction matters, not its
                    // length.
                    transform.rotation = Quaternion.LookRotation(m_Direction);
                    break;
            }
        }
}
