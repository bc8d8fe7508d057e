/*
 * Once, at Start, moves the object horizontally to the left or right edge of the scene camera's
 * view at the object's depth, plus m_Offest; y and z stay unchanged.
 */
using UnityEngine;

using leash;
using leash.core.config;
using leash.core.logging;
using leash.core.behaviour;

public class PositionObjectAtEdgeOfScreen : BaseBehaviour
{
    public enum Edge { Left, Right };

    public Edge m_Edge;
    public float m_Offest;

    public PositionObjectAtEdgeOfScreen () : base(LogGroups.Graphics, "PositionObjectAtEdgeOfScreen") { }

    void Start()
    {
        Camera cameraBG = ZEnvironment.get.m_SceneCamera;

        // The z gap serves as the viewport depth, placing the edge points on the object's plane
        // when the camera looks along z.
        float fDistance = (transform.position - cameraBG.transform.position).z;

        float minX = cameraBG.ViewportToWorldPoint(new Vector3(0, 0, fDistance)).x;
        float maxX = cameraBG.ViewportToWorldPoint(new Vector3(1, 0, fDistance)).x;

        Vector3 position;

        if (m_Edge == Edge.Right)
        {
            // The offset is added on both edges, so a positive value moves the object right on
            // either side.
            position = new Vector3(maxX + m_Offest, transform.position.y, transform.position.z);
        }
        else
        {
            position = new Vector3(minX + m_Offest, transform.position.y, transform.position.z);
        }

        transform.position = position;
    }
}
