// Stand-in for the maker's Fyber offer-wall SDK. No offer server is reached from this machine: the
// offer wall closes on the next frame without opening and no reward is ever reported.
using System;
using UnityEngine;
using Zenmetor.Plugins;

namespace Zenmetor
{
	public static class Fyber
	{
		public static event Action<uint> onReward;
		public static event Action onOfferwallClosed;

		public static void Init(string appId, string userId, string securityToken, bool useServerSideCallback)
		{
		}

		public static void ShowOfferwall()
		{
			Debug.Log("Fyber: no offer wall available.");
			NextFrame.Run(delegate
			{
				if (onOfferwallClosed != null)
				{
					onOfferwallClosed();
				}
			});
		}
	}
}
