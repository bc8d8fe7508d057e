// Stand-in for Unity's UnityEngine.Renderer family, MeshFilter and Mesh (hold what is set; bounds computed from sprite or mesh; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] m_Shared = new Material[0];
		private bool m_Instanced;
		private string m_SortingLayerName = "Default";
		private readonly MaterialPropertyBlock m_Block = new MaterialPropertyBlock();

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }

		public int sortingLayerID
		{
			get { return SortingLayers.NameToID(m_SortingLayerName); }
			set { m_SortingLayerName = SortingLayers.IDToName(value); }
		}

		public string sortingLayerName
		{
			get { return m_SortingLayerName; }
			set { m_SortingLayerName = value ?? "Default"; }
		}

		public Material sharedMaterial
		{
			get { return m_Shared.Length > 0 ? m_Shared[0] : null; }
			set { m_Shared = new Material[] { value }; m_Instanced = false; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Shared.Clone(); }
			set { m_Shared = value != null ? (Material[])value.Clone() : new Material[0]; m_Instanced = false; }
		}

		// Like Unity, the first read makes this renderer's own copies of its materials.
		public Material material
		{
			get { Instance(); return sharedMaterial; }
			set { sharedMaterial = value; m_Instanced = true; }
		}

		public Material[] materials
		{
			get { Instance(); return sharedMaterials; }
			set { sharedMaterials = value; m_Instanced = true; }
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			m_Block.m_Props.CopyFrom(properties.m_Props);
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.m_Props.CopyFrom(m_Block.m_Props);
		}

		// World-space box of what the renderer would draw.
		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds;
				Vector3 lo = local.min;
				Vector3 hi = local.max;
				Bounds world = new Bounds(transform.TransformPoint(lo), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z);
					world.Encapsulate(transform.TransformPoint(corner));
				}
				return world;
			}
		}

		internal virtual Bounds LocalBounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Mesh mesh = filter != null ? filter.sharedMesh : null;
				return mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
			}
		}

		private void Instance()
		{
			if (m_Instanced)
			{
				return;
			}
			m_Instanced = true;
			for (int i = 0; i < m_Shared.Length; i++)
			{
				if (m_Shared[i] != null)
				{
					Material copy = new Material(m_Shared[i]);
					copy.name = m_Shared[i].name + " (Instance)";
					m_Shared[i] = copy;
				}
			}
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;

		internal override Bounds LocalBounds
		{
			get { return sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero); }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public sealed class MeshFilter : Component
	{
		private Mesh m_Mesh;
		private bool m_Instanced;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; m_Instanced = false; }
		}

		public Mesh mesh
		{
			get
			{
				if (!m_Instanced)
				{
					m_Instanced = true;
					m_Mesh = m_Mesh != null ? m_Mesh.Copy() : new Mesh();
				}
				return m_Mesh;
			}
			set { m_Mesh = value; m_Instanced = true; }
		}
	}

	public sealed class Mesh : Object
	{
		private Vector3[] m_Vertices = new Vector3[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
		}

		public int[] triangles { get; set; } = new int[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public Bounds bounds { get; set; }

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			triangles = new int[0];
			uv = new Vector2[0];
			uv2 = new Vector2[0];
			colors32 = new Color32[0];
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++)
			{
				b.Encapsulate(m_Vertices[i]);
			}
			bounds = b;
		}

		public void RecalculateNormals()
		{
		}

		public void Optimize()
		{
		}

		internal Mesh Copy()
		{
			Mesh m = new Mesh();
			m.name = name + " Instance";
			m.m_Vertices = (Vector3[])m_Vertices.Clone();
			m.triangles = (int[])triangles.Clone();
			m.uv = (Vector2[])uv.Clone();
			m.uv2 = (Vector2[])uv2.Clone();
			m.colors32 = (Color32[])colors32.Clone();
			m.bounds = bounds;
			return m;
		}
	}

	// Sorting layer names and ids (not Unity API): each name gets a stable id the first time it is used (Default is 0).
	internal static class SortingLayers
	{
		private static readonly List<string> s_Names = new List<string> { "Default" };

		public static int NameToID(string name)
		{
			lock (s_Names)
			{
				int index = s_Names.IndexOf(name ?? "Default");
				if (index < 0)
				{
					s_Names.Add(name);
					index = s_Names.Count - 1;
				}
				return index;
			}
		}

		public static string IDToName(int id)
		{
			lock (s_Names)
			{
				return id >= 0 && id < s_Names.Count ? s_Names[id] : "Default";
			}
		}
	}
}
