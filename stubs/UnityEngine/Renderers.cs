// Stand-in for the game engine's renderer components (4.x scripting API): they hold materials and
// settings the game sets and reads. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] m_Materials = new Material[1];
		[System.NonSerialized]
		private bool m_Instanced;

		public bool enabled { get; set; } = true;

		public int lightmapIndex { get; set; } = -1;

		public Vector4 lightmapTilingOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

		public bool useLightProbes { get; set; }

		public Transform lightProbeAnchor { get; set; }

		/// <summary>
		/// Unity's isVisible means some camera sees the renderer; this stub asks only that it is
		/// enabled and its object active.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }

		// World box of the object's mesh when it has one, else an empty box at its position.
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Mesh mesh = filter != null ? filter.sharedMesh : null;
				if (mesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds local = mesh.bounds;
				Bounds world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 corner = local.min + Vector3.Scale(local.size, new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1));
					world.Encapsulate(transform.TransformPoint(corner));
				}
				return world;
			}
		}

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0) m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); }
		}

		// The first use gives this renderer its own copies of its materials, as the engine does.
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0) m_Materials = new Material[1];
				Instance();
				return m_Materials[0];
			}
			set
			{
				sharedMaterial = value;
			}
		}

		public Material[] materials
		{
			get
			{
				Instance();
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		private void Instance()
		{
			if (m_Instanced) return;
			m_Instanced = true;
			for (int i = 0; i < m_Materials.Length; i++)
			{
				Material m = m_Materials[i] != null ? new Material(m_Materials[i]) : new Material();
				if (m_Materials[i] != null) m.name = m_Materials[i].name + " (Instance)";
				m_Materials[i] = m;
			}
		}

		// Values drawn over the shared materials without copying them; kept, not drawn.
		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			propertyBlock = properties;
		}

		internal MaterialPropertyBlock propertyBlock { get; private set; }
	}

	public class MaterialPropertyBlock
	{
		private Dictionary<string, object> m_Values = new Dictionary<string, object>();

		public void Clear() { m_Values.Clear(); }

		public void SetColor(string name, Color value) { m_Values[name] = value; }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Transform[] bones { get; set; } = new Transform[0];

		public Mesh sharedMesh { get; set; }

		public bool updateWhenOffscreen { get; set; }
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] m_Positions = new Vector3[0];

		private Color m_StartColor = Color.white;
		private Color m_EndColor = Color.white;
		private float m_StartWidth = 1f;
		private float m_EndWidth = 1f;

		public void SetVertexCount(int count) { System.Array.Resize(ref m_Positions, Mathf.Max(0, count)); }

		public void SetPosition(int index, Vector3 position)
		{
			if (index >= 0 && index < m_Positions.Length) m_Positions[index] = position;
		}

		public void SetColors(Color start, Color end)
		{
			m_StartColor = start;
			m_EndColor = end;
		}

		public void SetWidth(float start, float end)
		{
			m_StartWidth = start;
			m_EndWidth = end;
		}
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		public Mesh mesh
		{
			get
			{
				// Unity copies an assigned mesh on first use of mesh; this stub returns the shared
				// mesh itself.
				if (sharedMesh == null) sharedMesh = new Mesh();
				return sharedMesh;
			}
			set { sharedMesh = value; }
		}
	}
}
