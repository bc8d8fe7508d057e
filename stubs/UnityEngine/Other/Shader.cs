// Stand-in for Unity's UnityEngine.Shader, Material and MaterialPropertyBlock (properties kept by name id and read back; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();

		// Any name is found; the same name answers the same Shader.
		public static Shader Find(string name)
		{
			lock (s_Found)
			{
				Shader shader;
				if (!s_Found.TryGetValue(name ?? "", out shader))
				{
					shader = new Shader();
					shader.name = name ?? "";
					s_Found[shader.name] = shader;
				}
				return shader;
			}
		}

		// Deterministic: the same CRC-32 hash as Animator.StringToHash.
		public static int PropertyToID(string name)
		{
			return Animator.StringToHash(name);
		}
	}

	// Values kept per property id, for Material and MaterialPropertyBlock.
	internal class ShaderProperties
	{
		internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();

		internal T Get<T>(int id, T fallback)
		{
			object v;
			return Values.TryGetValue(id, out v) && v is T ? (T)v : fallback;
		}

		internal void CopyFrom(ShaderProperties other)
		{
			Values.Clear();
			foreach (KeyValuePair<int, object> pair in other.Values)
			{
				Values[pair.Key] = pair.Value;
			}
		}
	}

	public class Material : Object
	{
		private static readonly int kMainTex = Shader.PropertyToID("_MainTex");
		private static readonly int kColor = Shader.PropertyToID("_Color");

		internal readonly ShaderProperties m_Props = new ShaderProperties();

		public Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		// A copy with the source's shader and properties (as a renderer's .material makes).
		public Material(Material source)
		{
			if (source != null)
			{
				name = source.name;
				shader = source.shader;
				renderQueue = source.renderQueue;
				m_Props.CopyFrom(source.m_Props);
			}
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		public Color color
		{
			get { return GetColor(kColor); }
			set { SetColor(kColor, value); }
		}

		public Texture mainTexture
		{
			get { return m_Props.Get<Texture>(kMainTex, null); }
			set { m_Props.Values[kMainTex] = value; }
		}

		public Vector2 mainTextureScale
		{
			get { return m_Props.Get(Shader.PropertyToID("_MainTex_ST.scale"), Vector2.one); }
			set { m_Props.Values[Shader.PropertyToID("_MainTex_ST.scale")] = value; }
		}

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int id, Color value) { m_Props.Values[id] = value; }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		public Color GetColor(int id) { return m_Props.Get(id, Color.white); }

		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int id, float value) { m_Props.Values[id] = value; }
		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int id) { return m_Props.Get(id, 0f); }

		public void SetInt(string name, int value) { SetInt(Shader.PropertyToID(name), value); }
		public void SetInt(int id, int value) { m_Props.Values[id] = (float)value; }
		public int GetInt(string name) { return GetInt(Shader.PropertyToID(name)); }
		public int GetInt(int id) { return (int)m_Props.Get(id, 0f); }

		public void SetTextureOffset(string name, Vector2 value) { m_Props.Values[Shader.PropertyToID(name + "_ST.offset")] = value; }
		public Vector2 GetTextureOffset(string name) { return m_Props.Get(Shader.PropertyToID(name + "_ST.offset"), Vector2.zero); }
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly ShaderProperties m_Props = new ShaderProperties();

		public void Clear() { m_Props.Values.Clear(); }

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int id, Color value) { m_Props.Values[id] = value; }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		public Color GetColor(int id) { return m_Props.Get(id, Color.clear); }
	}
}
