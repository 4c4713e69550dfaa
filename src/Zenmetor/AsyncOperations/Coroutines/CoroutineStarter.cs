/*
 * Runs coroutines for plain classes on one shared MonoBehaviour host.
 */
using System.Collections;
using System.Collections.Generic;

using Zenmetor.AsyncOperations.Coroutines.Internals;

using UnityEngine;

namespace Zenmetor.AsyncOperations.Coroutines
{
	public class CoroutineStarter : ICoroutineStarter
	{
		private static CoroutineHost _host;

		private static string hostName = "_Zenmetor.Coroutines.CoroutineStarter";

		private static CoroutineHost host
		{
			get
			{
				// The host is created lazily on first use, kept across scene loads, disabled and
				// set to skip GUI layout; every StartCoroutine call goes through it.
				if (_host == null)
				{
					var hostGO = new GameObject(hostName);

					GameObject.DontDestroyOnLoad(hostGO);
					_host = hostGO.AddComponent<CoroutineHost>();

					_host.enabled = false;
					_host.useGUILayout = false;
				}
				return _host;
			}
		}

		public object StartCoroutine(IEnumerator enumerator)
		{
			return host.StartCoroutine(enumerator);
		}
	}
}
