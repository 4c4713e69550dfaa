// Stand-in for the maker's build system data (Zenmetor.UnityBuildSystem.BuildInfo): the bundle id,
// version and tag of this build, taken from the game's own build info.
namespace Zenmetor.UnityBuildSystem
{
	public static class BuildInfo
	{
		public static string bundleId
		{
			get { return "local." + HdBuildInfo.kProjectName.ToLowerInvariant(); }
		}

		public static string bundleVersion
		{
			get { return HdBuildInfo.kVersion; }
		}

		public static string buildTag
		{
			get { return HdBuildInfo.kChangelist; }
		}
	}
}
