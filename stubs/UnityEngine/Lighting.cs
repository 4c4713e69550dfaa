// Stand-in for the game engine's lights, projectors, flares, occlusion portals and scene render
// settings (4.x scripting API): plain holders of values. Nothing is lit or drawn; no light probes are baked.
namespace UnityEngine
{
	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2,
		Area = 3
	}

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;

		public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

		public float intensity { get; set; } = 1f;
	}

	public class Projector : Behaviour
	{
		public Material material { get; set; }

		public float nearClipPlane { get; set; } = 0.1f;

		public float farClipPlane { get; set; } = 100f;

		public float orthographicSize { get; set; } = 10f;
	}

	public class Flare : Object
	{
	}

	public class LensFlare : Behaviour
	{
		public Flare flare { get; set; }

		public float brightness { get; set; } = 1f;

		public Color color { get; set; } = Color.white;
	}

	public class OcclusionPortal : Component
	{
		public bool open { get; set; } = true;
	}

	public static class RenderSettings
	{
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);

		public static float fogEndDistance { get; set; } = 300f;
	}

	public sealed class LightProbes : Object
	{
		public void GetInterpolatedLightProbe(Vector3 position, Renderer renderer, float[] coefficients)
		{
		}
	}

	public static class LightmapSettings
	{
		public static LightProbes lightProbes { get; set; }
	}
}
