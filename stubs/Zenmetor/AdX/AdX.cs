// Stand-in for the maker's AdX attribution SDK: the events are accepted and written to the log;
// nothing is sent.
using UnityEngine;

namespace Zenmetor.AdX
{
	public static class AdX
	{
		public static void Init(string urlScheme, string clientId, string appleId)
		{
			Debug.Log("AdX: init " + clientId);
		}

		public static void TrackSuccessfulPurchase(decimal price, string currencyCode)
		{
			Debug.Log(string.Format("AdX: purchase {0} {1}", price, currencyCode));
		}

		public static void TrackAction(string action)
		{
			Debug.Log("AdX: action " + action);
		}
	}
}
