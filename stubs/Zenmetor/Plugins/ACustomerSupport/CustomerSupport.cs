// Stand-in for the maker's Android customer-support plug-in (Zenmetor.Plugins.ACustomerSupport). No
// support server is reached from this machine: there are no notifications and the help screen does
// not open.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.Plugins.ACustomerSupport
{
	public class NotificationReceivedEventArgs : EventArgs
	{
		public int NotificationCount { get; private set; }
	}

	public static class CustomerSupport
	{
		public static event EventHandler<NotificationReceivedEventArgs> NotificationReceived;

		public static int NotificationCount
		{
			get { return 0; }
		}

		public static void Init()
		{
		}

		public static void Init(string apiKey, string appId, string domain)
		{
		}

		public static void SetUserId(string userId)
		{
		}

		public static void SetUserData(Dictionary<string, string> userData)
		{
		}

		public static void QueryNotifications()
		{
		}

		public static void Launch()
		{
			Debug.Log("CustomerSupport: no support service on this device.");
		}
	}
}
