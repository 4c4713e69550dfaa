// Stand-in for the maker's Adjust attribution wrapper: the events are accepted and written to the
// log; nothing is sent.
using UnityEngine;

namespace Zenmetor
{
	public static class ZenmetorAdjust
	{
		public static void Init(string appToken, bool deviceIsRooted)
		{
			Debug.Log("ZenmetorAdjust: init " + appToken);
		}

		public static void TrackSuccessfulPurchase(int priceInCents, string eventToken)
		{
			Debug.Log(string.Format("ZenmetorAdjust: purchase {0} cents ({1})", priceInCents, eventToken));
		}

		public static void TrackAction(string eventToken)
		{
			Debug.Log("ZenmetorAdjust: action " + eventToken);
		}
	}
}
