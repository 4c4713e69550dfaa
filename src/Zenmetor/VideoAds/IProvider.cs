/*
 * Initializes a video-ad provider and returns its implementation.
 */
namespace Zenmetor.VideoAds
{
	public interface IProvider
	{
		Zenmetor.VideoAds.Providers.IProviderImpl Init();
	}
}
