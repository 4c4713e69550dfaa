/*
 * Where localization resources load from; None is 0, and AssetBundle and AssetBundles are distinct
 * values.
 */
namespace Zenmetor.Localization.Config
{
	public enum ResourceSource
	{
		None = 0,
		Resources,
		AssetBundle,
		StreamingAssets,
		AssetBundles,
	}
}
