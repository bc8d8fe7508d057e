// Stand-in for Unity's UnityEngine.Canvas, CanvasRenderer and RenderMode (hold what is set; a screen space camera canvas
// stands before its camera; nothing is drawn).
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	public sealed class Canvas : Behaviour
	{
		private string m_SortingLayerName = "Default";

		private Camera m_WorldCamera;
		private float m_PlaneDistance = 100f;

		public RenderMode renderMode { get; set; }

		// A screen space camera canvas stands in front of its camera at the plane distance, turned as the camera is (set
		// when either is set); its children's world positions follow it.
		public Camera worldCamera
		{
			get { return m_WorldCamera; }
			set { m_WorldCamera = value; FaceCamera(); }
		}

		public float planeDistance
		{
			get { return m_PlaneDistance; }
			set { m_PlaneDistance = value; FaceCamera(); }
		}

		private void FaceCamera()
		{
			if (renderMode == RenderMode.ScreenSpaceCamera && m_WorldCamera != null)
			{
				transform.rotation = m_WorldCamera.transform.rotation;
				transform.position = m_WorldCamera.transform.position + m_WorldCamera.transform.rotation * Vector3.forward * m_PlaneDistance;
			}
		}
		public int sortingOrder { get; set; }
		public float scaleFactor { get; set; } = 1f;

		public int sortingLayerID
		{
			get { return SortingLayers.NameToID(m_SortingLayerName); }
			set { m_SortingLayerName = SortingLayers.IDToName(value); }
		}

	}

	public sealed class CanvasRenderer : Component
	{
		private float m_Alpha = 1f;

		public void SetAlpha(float alpha)
		{
			m_Alpha = alpha;
		}

		public float GetAlpha()
		{
			return m_Alpha;
		}

	}
}
