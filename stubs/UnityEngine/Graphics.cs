// Stand-in for the game engine's immediate drawing classes (4.x scripting API): GL and Gizmos keep
// only their state. Nothing is drawn.
namespace UnityEngine
{
	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
		{
		}

		public static void Viewport(Rect pixelRect)
		{
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawSphere(Vector3 center, float radius)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawIcon(Vector3 center, string name)
		{
		}
	}
}
