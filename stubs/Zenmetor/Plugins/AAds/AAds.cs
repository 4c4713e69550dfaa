// Stand-in for the maker's Android ads plug-in (AAds and its PlayHaven and Tapjoy parts). No ad
// network is reached from this machine: no content is shown, no points and no rewards arrive.
using System;
using UnityEngine;
using Zenmetor.Plugins.AAds;

public static class AAds
{
	public static void Init(string listenerName)
	{
		Debug.Log("AAds: no ad network on this device.");
	}

	public static class PlayHaven
	{
		public static event EventHandler<RewardsReceivedEventArgs> RewardsReceived;

		public static void Init(string listenerName)
		{
		}

		/// <summary>
		/// The handler would run when shown content asks to buy an item; no content is shown here.
		/// </summary>
		public static void RegisterPurchaseRequestedHandler(Func<string, bool> handler)
		{
		}

		public static void ReportResolution(string productId, int quantity, string resolution)
		{
			Debug.Log(string.Format("AAds.PlayHaven: purchase resolution {0} x{1}: {2}", productId, quantity, resolution));
		}
	}

	public static class Tapjoy
	{
		public static void Init(string listenerName, string userId)
		{
		}

		/// <summary>
		/// No offer was completed, so no points are reported.
		/// </summary>
		public static void GetPoints()
		{
		}

		public static void ClearPoints()
		{
		}
	}
}
