/*
 * Requesting an interstitial by ad unit id and keywords returns a prefetch handle and also passes
 * it to onFinish; Show does the same with a show handle.
 */
using System;

namespace Zenmetor.MoPub
{
	public interface IMoPub
	{
		IMoPubInterstitialPrefetch RequestInterstitialAd(string adUnitId, string keywords, Action<IMoPubInterstitialPrefetch> onFinish);
	}

	public interface IMoPubInterstitial
	{
		IMoPubInterstitialShow Show(Action<IMoPubInterstitialShow> onFinish);
	}
}
