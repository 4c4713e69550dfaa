// Stand-in for the maker's PlayHaven content interface. No content server is reached from this
// machine: there is no content to cancel, no badge, and resolutions are only logged.
using UnityEngine;

namespace Zenmetor
{
	public static class PlayHavenInterface
	{
		public enum PurchaseResult
		{
			Buy,
			Cancel,
			Error,
		}

		public static void SendVgpResolutionRequest(global::PlayHaven.PurchaseResolution resolution)
		{
			Debug.Log("PlayHavenInterface: purchase resolution " + resolution);
		}

		/// <summary>
		/// No content server answered, so there is no badge to show.
		/// </summary>
		public static string GetBadgeNumber()
		{
			return string.Empty;
		}

		public static void CancelCurrentContentRequest()
		{
		}

		public static void Destroy()
		{
		}
	}
}
