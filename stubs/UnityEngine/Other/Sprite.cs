// Stand-in for Unity's UnityEngine.Sprite (rect, pivot and bounds computed for real; nothing is drawn).
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		private Rect m_Rect;
		private Vector2 m_Pivot;
		private float m_PixelsPerUnit;

		// A blank placeholder sprite of 100x100 pixels at 100 pixels a unit (one unit square), as Resources gives for missing art.
		public Sprite()
		{
			m_Rect = new Rect(0f, 0f, 100f, 100f);
			m_Pivot = new Vector2(50f, 50f);
			m_PixelsPerUnit = 100f;
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return Create(texture, rect, pivot, 100f);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite sprite = new Sprite();
			sprite.texture = texture;
			sprite.m_Rect = rect;
			sprite.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			sprite.m_PixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f;
			sprite.name = texture != null ? texture.name : "";
			return sprite;
		}

		public Texture2D texture { get; private set; }
		public Rect rect { get { return m_Rect; } }
		public Vector2 pivot { get { return m_Pivot; } }
		public float pixelsPerUnit { get { return m_PixelsPerUnit; } }

		// Local-space bounds: the rect in units, offset so that the pivot is at the origin.
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
				Vector3 center = new Vector3((m_Rect.width / 2f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height / 2f - m_Pivot.y) / m_PixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}
	}
}
