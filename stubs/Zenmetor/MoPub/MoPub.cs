// Stand-in for the maker's MoPub interstitial SDK: the prefetch and show handles, and the
// placeholder client (MoPub_Dummy) the game creates. No ad network is reached from this machine:
// a request finishes on a later frame with nothing fetched.
using System;
using System.Collections;
using Zenmetor.AsyncOperations.Coroutines;

namespace Zenmetor.MoPub
{
	public interface IMoPubInterstitialPrefetch
	{
	}

	public interface IMoPubInterstitialShow
	{
	}

	public class MoPub_Dummy : IMoPub
	{
		private readonly ICoroutineStarter _starter;

		public MoPub_Dummy(ICoroutineStarter starter)
		{
			_starter = starter;
		}

		public IMoPubInterstitialPrefetch RequestInterstitialAd(string adUnitId, string keywords, Action<IMoPubInterstitialPrefetch> onFinish)
		{
			NoFill prefetch = new NoFill();
			_starter.StartCoroutine(Finish(prefetch, onFinish));
			return prefetch;
		}

		private IEnumerator Finish(IMoPubInterstitialPrefetch prefetch, Action<IMoPubInterstitialPrefetch> onFinish)
		{
			yield return null;
			if (onFinish != null)
			{
				onFinish(prefetch);
			}
		}

		private class NoFill : IMoPubInterstitialPrefetch
		{
		}
	}
}
