// Stand-in for the engine's Resources.
namespace UnityEngine
{
	public sealed class Resources
	{
		internal static void ClearCache()
		{
		}
	}
}
