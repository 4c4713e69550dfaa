// Stand-in for the game engine's rendering types (4.x scripting API): renderers, materials, shaders,
// textures and meshes only hold the values the game sets and reads. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		ARGB32 = 0
	}

	public enum TextureFormat
	{
		ARGB32 = 5
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public enum MeshTopology
	{
		Triangles = 0,
		Quads = 2,
		Lines = 3,
		LineStrip = 4,
		Points = 5
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
		private static readonly List<string> s_PropertyNames = new List<string>();
		private static readonly HashSet<string> s_Keywords = new HashSet<string>();
		internal static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();

		public static int globalMaximumLOD { get; set; } = int.MaxValue;

		// No shader files exist here: every name finds the one placeholder shader of that name.
		public static Shader Find(string name)
		{
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader) || !shader)
			{
				shader = new Shader();
				shader.name = name;
				s_Shaders[name] = shader;
			}
			return shader;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!s_PropertyIds.TryGetValue(name, out id))
			{
				id = s_PropertyNames.Count;
				s_PropertyNames.Add(name);
				s_PropertyIds[name] = id;
			}
			return id;
		}

		internal static string IDToProperty(int id)
		{
			return id >= 0 && id < s_PropertyNames.Count ? s_PropertyNames[id] : "#" + id;
		}

		public static void EnableKeyword(string keyword) { s_Keywords.Add(keyword); }

		public static void DisableKeyword(string keyword) { s_Keywords.Remove(keyword); }

		public static void SetGlobalFloat(string propertyName, float value) { s_Globals[propertyName] = value; }

		public static void SetGlobalFloat(int nameID, float value) { SetGlobalFloat(IDToProperty(nameID), value); }

		public static void SetGlobalColor(string propertyName, Color color) { s_Globals[propertyName] = color; }

		public static void SetGlobalColor(int nameID, Color color) { SetGlobalColor(IDToProperty(nameID), color); }

		public static void SetGlobalVector(string propertyName, Vector4 vec) { s_Globals[propertyName] = vec; }

		public static void SetGlobalVector(int nameID, Vector4 vec) { SetGlobalVector(IDToProperty(nameID), vec); }

		public static void SetGlobalTexture(string propertyName, Texture tex) { s_Globals[propertyName] = tex; }

		public static void SetGlobalTexture(int nameID, Texture tex) { SetGlobalTexture(IDToProperty(nameID), tex); }
	}

	public class Material : Object
	{
		private Dictionary<string, object> m_Values = new Dictionary<string, object>();
		private List<string> m_Keywords = new List<string>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			if ((object)source == null) return;
			name = source.name;
			shader = source.shader;
			m_Values = new Dictionary<string, object>(source.m_Values);
			m_Keywords = new List<string>(source.m_Keywords);
		}

		public Material(string contents)
		{
			// Unity compiles the string as shader source; this stub takes it as a shader name.
			shader = Shader.Find(contents);
		}

		public Material()
		{
		}

		public Shader shader { get; set; }

		public string[] shaderKeywords
		{
			get { return m_Keywords.ToArray(); }
			set { m_Keywords = new List<string>(value ?? new string[0]); }
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		private T Get<T>(string key, T fallback)
		{
			object v;
			if (m_Values.TryGetValue(key, out v) && v is T) return (T)v;
			return fallback;
		}

		/// <summary>
		/// Unity asks whether the shader has the property; this stub asks only whether this
		/// material holds a value for it.
		/// </summary>
		public bool HasProperty(string propertyName) { return m_Values.ContainsKey(propertyName); }

		public bool HasProperty(int nameID) { return HasProperty(Shader.IDToProperty(nameID)); }

		public void SetFloat(string propertyName, float value) { m_Values[propertyName] = value; }

		public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToProperty(nameID), value); }

		public float GetFloat(string propertyName) { return Get(propertyName, 0f); }

		public float GetFloat(int nameID) { return GetFloat(Shader.IDToProperty(nameID)); }

		public void SetColor(string propertyName, Color color) { m_Values[propertyName] = color; }

		public void SetColor(int nameID, Color color) { SetColor(Shader.IDToProperty(nameID), color); }

		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }

		public Color GetColor(int nameID) { return GetColor(Shader.IDToProperty(nameID)); }

		public void SetVector(string propertyName, Vector4 vector) { m_Values[propertyName] = vector; }

		public void SetVector(int nameID, Vector4 vector) { SetVector(Shader.IDToProperty(nameID), vector); }

		public void SetTexture(string propertyName, Texture texture) { m_Values[propertyName] = texture; }

		public void SetTexture(int nameID, Texture texture) { SetTexture(Shader.IDToProperty(nameID), texture); }

		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }

		public Texture GetTexture(int nameID) { return GetTexture(Shader.IDToProperty(nameID)); }

		public void SetTextureOffset(string propertyName, Vector2 offset) { m_Values[propertyName + "#offset"] = offset; }

		public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "#offset", Vector2.zero); }

		public void SetTextureScale(string propertyName, Vector2 scale) { m_Values[propertyName + "#scale"] = scale; }

		public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "#scale", Vector2.one); }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }

		public virtual int height { get; set; }

		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		private Color[] m_Pixels;

		public Texture2D(int width, int height)
			: this(width, height, TextureFormat.ARGB32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			m_Pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= width || y >= height) return;
			m_Pixels[y * width + x] = color;
		}

		// Coordinates outside the texture are clamped to its edge.
		public Color GetPixel(int x, int y)
		{
			if (width <= 0 || height <= 0) return Color.clear;
			// Unity clamps or repeats by wrapMode; this stub always clamps.
			x = Mathf.Clamp(x, 0, width - 1);
			y = Mathf.Clamp(y, 0, height - 1);
			return m_Pixels[y * width + x];
		}

		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps)
		{
		}

		/// <summary>
		/// makeNoLongerReadable is ignored, so pixels stay readable, unlike Unity.
		/// </summary>
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		// Packs the textures in one row, each in its own rectangle (in 0..1 of the atlas).
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
		{
			Rect[] rects = new Rect[textures.Length];
			int w = 0, h = 0;
			foreach (Texture2D t in textures)
			{
				w += t.width + padding;
				h = Mathf.Max(h, t.height);
			}
			// Unity scales textures down to fit the maximum size; this stub only clips the atlas,
			// so rects can reach past 1.
			w = Mathf.Max(1, Mathf.Min(w, maximumAtlasSize));
			h = Mathf.Max(1, Mathf.Min(h, maximumAtlasSize));
			this.width = w;
			this.height = h;
			// Unlike Unity, source pixels are not copied in, so the atlas stays blank.
			m_Pixels = new Color[w * h];
			int x = 0;
			for (int i = 0; i < textures.Length; i++)
			{
				rects[i] = new Rect((float)x / w, 0f, (float)textures[i].width / w, (float)textures[i].height / h);
				x += textures[i].width + padding;
			}
			return rects;
		}

		public Rect[] PackTextures(Texture2D[] textures, int padding) { return PackTextures(textures, padding, 2048); }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
		}

		public static RenderTexture active { get; set; }

		public int depth { get; set; }

		public RenderTextureFormat format { get; set; }

		public RenderBuffer colorBuffer { get { return new RenderBuffer(); } }

		public RenderBuffer depthBuffer { get { return new RenderBuffer(); } }

		public void Release()
		{
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			return new RenderTexture(width, height, depthBuffer, format);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
		}
	}

	public struct RenderBuffer
	{
	}

	public class Mesh : Object
	{
		private int[][] m_Indices = new int[][] { new int[0] };
		private MeshTopology[] m_Topology = new MeshTopology[] { MeshTopology.Triangles };
		private Vector3[] m_Vertices = new Vector3[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone();
				RecalculateBounds();
			}
		}

		public Vector3[] normals { get; set; } = new Vector3[0];

		public Vector4[] tangents { get; set; } = new Vector4[0];

		public Vector2[] uv { get; set; } = new Vector2[0];

		public Vector2[] uv1 { get; set; } = new Vector2[0];

		public Vector2[] uv2 { get; set; } = new Vector2[0];

		public int vertexCount { get { return m_Vertices.Length; } }

		public Bounds bounds { get; set; }

		public int subMeshCount
		{
			get { return m_Indices.Length; }
			set
			{
				System.Array.Resize(ref m_Indices, value);
				System.Array.Resize(ref m_Topology, value);
				for (int i = 0; i < value; i++)
					if (m_Indices[i] == null) m_Indices[i] = new int[0];
			}
		}

		public int[] GetIndices(int submesh) { return (int[])m_Indices[submesh].Clone(); }

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			// Unity rejects a submesh past the count; this stub grows the mesh to hold it.
			if (submesh >= subMeshCount) subMeshCount = submesh + 1;
			m_Indices[submesh] = (int[])(indices ?? new int[0]).Clone();
			m_Topology[submesh] = topology;
		}

		public MeshTopology GetTopology(int submesh) { return m_Topology[submesh]; }

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
			bounds = b;
		}

		// Each vertex gets the normalised sum of the normals of the triangles that use it.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			for (int s = 0; s < m_Indices.Length; s++)
			{
				if (m_Topology[s] != MeshTopology.Triangles) continue;
				int[] t = m_Indices[s];
				for (int i = 0; i + 2 < t.Length; i += 3)
				{
					Vector3 f = Vector3.Cross(m_Vertices[t[i + 1]] - m_Vertices[t[i]], m_Vertices[t[i + 2]] - m_Vertices[t[i]]);
					n[t[i]] += f;
					n[t[i + 1]] += f;
					n[t[i + 2]] += f;
				}
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}
	}
}
