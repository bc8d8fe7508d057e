/*
 * Each frame, turns the object to face its previous position, then applies a fixed roll offset.
 * After the first few frames since enable, it limits how far the z rotation may change per frame.
 */
using UnityEngine;

public class OrientTouchFrosting : MonoBehaviour 
{
    private Vector3 lastPosition;
    private Quaternion lastRotation;

    public float m_MaxRotationPerFrame = 10.0f;
    /// <summary>
    /// Frames left unclamped after enable so the initial facing can settle; OnEnable resets the
    /// counter.
    /// </summary>
    private int m_FrameToBeginRestrainingRotation = 3;
    private int frameCount = 0;

	// Use this for initialization
	void Start () 
    {
        lastPosition = transform.position;
        lastRotation = transform.rotation;
	}
	
    void OnEnable()
    {
        frameCount = 0;
        lastPosition = transform.position;
        lastRotation = transform.rotation;
    }

	// Update is called once per frame
	void Update () 
    {
        transform.LookAt(lastPosition);
        transform.Rotate(0f, 90f, -90f);

        if (frameCount >= m_FrameToBeginRestrainingRotation)
        {
            float difference = transform.rotation.eulerAngles.z - lastRotation.eulerAngles.z;
            // Handle flip from 360 -> 0 or from 0 -> 360
            if (Mathf.Abs(difference) > 180)
            {
                difference = (360-Mathf.Abs(difference)) * -Mathf.Sign(difference);
            }

            if (Mathf.Abs(difference) > m_MaxRotationPerFrame)
            {
                // Clamps by restarting from last frame's rotation and rolling the maximum step
                // toward the target.
                transform.rotation = lastRotation;
                transform.Rotate(new Vector3(0f, 0f, m_MaxRotationPerFrame * Mathf.Sign(difference)));
            }
        }

        lastPosition = transform.position;
        lastRotation = transform.rotation;
        frameCount++;
	}
}
