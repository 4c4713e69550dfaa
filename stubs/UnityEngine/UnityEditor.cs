// Stand-in for the engine's editor namespace, which a game file names in a using directive; the
// editor is not part of a player build.
namespace UnityEditor
{
	public static class EditorApplication
	{
	}
}
