using UnityEngine;

/// <summary>
/// The puzzle scene's environment: the component on the scene's root that holds the camera the board is seen
/// through, the anchors that effects fly to, and the frame (four corner markers) that the board is fitted into,
/// placed at the top, bottom or centre of that frame. ZEnvironment.get is the one in the scene.
/// </summary>
public class ZEnvironment : MonoBehaviour
{
	public enum PuzzlePosition
	{
		Top,
		Bottom,
		Center
	}

	public static ZEnvironment get { get; private set; }

	public Camera m_SceneCamera;

	public Transform m_CenterAnchor;

	public Transform m_PuzzleTopLeft;
	public Transform m_PuzzleTopRight;
	public Transform m_PuzzleBottomLeft;
	public Transform m_PuzzleBottomRight;

	public PuzzlePosition m_PuzzlePosition = PuzzlePosition.Center;

	void Awake()
	{
		get = this;
	}

	void OnDestroy()
	{
		if (get == this)
		{
			get = null;
		}
	}
}
