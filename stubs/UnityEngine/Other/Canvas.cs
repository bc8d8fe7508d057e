// Stand-in for Unity's UnityEngine.Canvas, CanvasRenderer and RenderMode (hold what is set; nothing is drawn).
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

		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public float planeDistance { get; set; } = 100f;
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
