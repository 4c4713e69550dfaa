// Stand-in for the game engine's Camera (4.x scripting API): holds its settings and does the real
// projection maths between world, viewport and screen points (perspective or orthographic). Nothing is drawn.
namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		private float m_Aspect = -1f;

		public float fieldOfView { get; set; } = 60f;

		public float nearClipPlane { get; set; } = 0.3f;

		public float farClipPlane { get; set; } = 1000f;

		public bool orthographic { get; set; }

		public float orthographicSize { get; set; } = 5f;

		public float depth { get; set; }

		public int cullingMask { get; set; } = -1;

		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

		public RenderTexture targetTexture { get; set; }

		public bool useOcclusionCulling { get; set; } = true;

		public float[] layerCullDistances { get; set; } = new float[32];

		// Normalised viewport rectangle on the screen.
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
		}

		public float pixelWidth { get { return pixelRect.width; } }

		public float pixelHeight { get { return pixelRect.height; } }

		public float aspect
		{
			get
			{
				if (m_Aspect > 0f) return m_Aspect;
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set { m_Aspect = value; }
		}

		// The enabled camera tagged MainCamera on an active object.
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		// Half extents of the view at one unit of depth (perspective) or in world units (orthographic).
		private Vector2 HalfView()
		{
			if (orthographic) return new Vector2(orthographicSize * aspect, orthographicSize);
			float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(t * aspect, t);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfView();
			float scale = orthographic ? 1f : local.z;
			if (scale == 0f) scale = 1E-05f;
			return new Vector3(0.5f + 0.5f * local.x / (scale * half.x), 0.5f + 0.5f * local.y / (scale * half.y), local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfView();
			float scale = orthographic ? 1f : position.z;
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * half.x * scale, (position.y - 0.5f) * 2f * half.y * scale, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		// A ray from the near plane through the point, away from the camera.
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.forward : origin - transform.position;
			return new Ray(origin, direction);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane;
			farClipPlane = other.farClipPlane;
			orthographic = other.orthographic;
			orthographicSize = other.orthographicSize;
			depth = other.depth;
			cullingMask = other.cullingMask;
			clearFlags = other.clearFlags;
			backgroundColor = other.backgroundColor;
			targetTexture = other.targetTexture;
			useOcclusionCulling = other.useOcclusionCulling;
			rect = other.rect;
			m_Aspect = other.m_Aspect;
			layerCullDistances = (float[])other.layerCullDistances.Clone();
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}

		/// <summary>
		/// This stub renders nothing, unlike Unity, which renders the camera's view once with the
		/// replacement shader.
		/// </summary>
		public void RenderWithShader(Shader shader, string replacementTag)
		{
		}
	}
}
