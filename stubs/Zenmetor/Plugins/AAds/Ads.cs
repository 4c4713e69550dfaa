// Stand-in for the maker's Android ads plug-in (Zenmetor.Plugins.AAds): interstitials, videos,
// offer walls and gifting. No ad network is reached from this machine: nothing fills, nothing is
// shown and no reward is ever reported.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.Plugins.AAds
{
	public enum PlacementStatus
	{
		Idle,
		Preloading,
		Preloaded,
		NotPreloaded,
	}

	public interface IReward
	{
		int Amount { get; }
		string Type { get; }
		string Source { get; }
		void Confirm();
	}

	public class RewardsReceivedEventArgs : EventArgs
	{
		public IEnumerable<IReward> Rewards { get; private set; }
	}

	public class PlacementStatusChangedEventArgs : EventArgs
	{
		public string Placement { get; private set; }
		public PlacementStatus Status { get; private set; }
	}

	public static class Advertising
	{
		public static void ShowInterstitial(string placement)
		{
			Debug.Log("Advertising: no fill for interstitial " + placement);
		}

		public static void LaunchOfferWall()
		{
			Debug.Log("Advertising: no offer wall available.");
		}
	}

	public static class VideoAds
	{
		public static event EventHandler<RewardsReceivedEventArgs> RewardsReceived;
		public static event EventHandler<PlacementStatusChangedEventArgs> PlacementStatusChanged;

		public static void Init()
		{
		}

		/// <summary>
		/// A preload never fills, so the placement never becomes Preloaded.
		/// </summary>
		public static void Preload(string placement)
		{
		}

		public static void Show()
		{
			Debug.Log("VideoAds: no video available.");
		}

		public static void Show(string placement)
		{
			Debug.Log("VideoAds: no video available for " + placement);
		}
	}

	public static class SponsorPay
	{
		public static event EventHandler<RewardsReceivedEventArgs> RewardsReceived;

		public static bool Initialized { get; private set; }

		public static void Init()
		{
			Initialized = true;
		}

		/// <summary>
		/// No offer was completed, so the query finds no reward.
		/// </summary>
		public static void QueryRewards()
		{
		}
	}

	public static class MoPub
	{
		public static void Init()
		{
		}
	}

	public static class Gifting
	{
		public static event EventHandler<RewardsReceivedEventArgs> RewardsReceived;

		public static bool Supported
		{
			get { return false; }
		}

		public static void Init()
		{
		}

		public static void Launch()
		{
			Debug.Log("Gifting: not supported on this device.");
		}
	}
}
