// Stand-in for the maker's Kontagent analytics SDK (the session API): the events are accepted and
// written to the log; nothing is sent and no server assigns a user id.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Zenmetor.Kontagent
{
	public static class Kontagent
	{
		public static void StartSession(string projectKey)
		{
			Debug.Log("Kontagent: session started.");
		}

		public static void RevenueTracking(int revenueInCents)
		{
			Debug.Log("Kontagent: revenue " + revenueInCents);
		}

		public static void LogEvent(string name, string st1, string st2, string st3, int? level, int? value, Dictionary<string, string> data)
		{
			StringBuilder line = new StringBuilder();
			line.AppendFormat("Kontagent: {0} st1={1} st2={2} st3={3} l={4} v={5}", name, st1, st2, st3, level, value);
			if (data != null)
			{
				foreach (KeyValuePair<string, string> entry in data)
				{
					line.AppendFormat(" {0}={1}", entry.Key, entry.Value);
				}
			}
			Debug.Log(line.ToString());
		}

		public static string GetUserID()
		{
			return string.Empty;
		}
	}
}
