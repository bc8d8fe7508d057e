/*
 * Forces a stored pose onto the transform every LateUpdate, after Update and animation have run,
 * writing world position, world rotation and local scale, each when its own flag or
 * ControlTransform is set. SetDesiredTransform only stores the pose. Start clears all flags, so
 * any flag set before Start is lost.
 */
using UnityEngine;

public class TransformController : MonoBehaviour
{

    private Vector3 m_vPosition;
    private Vector3 m_vScale;
    private Quaternion m_qRotation;

    public bool ControlTransform { get; set; }
    public bool ControlPosition { get; set; }
    public bool ControlRotation { get; set; }
    public bool ControlScale { get; set; }

    public void SetDesiredTransform(Vector3 vPosition, Quaternion qRotation, Vector3 vScale)
    {
        m_vPosition = vPosition;
        m_qRotation = qRotation;
        m_vScale = vScale;
    }

    void Start()
    {
        ControlTransform = false;
        ControlPosition = false;
        ControlRotation = false;
        ControlScale = false;
    }

    void LateUpdate()
    {
        if (ControlTransform || ControlPosition)
        {
            transform.position = m_vPosition;
        }
        if (ControlTransform || ControlRotation)
        {
            transform.rotation = m_qRotation;
        }
        if (ControlTransform || ControlScale)
        {
            transform.localScale = m_vScale;
        }
    }
}
