// Stand-in helper for the maker's device plug-ins: a device plug-in answers a request through a
// message on a later frame, so the stand-ins hand their answers to the next frame the same way.
using System;
using System.Collections;
using Zenmetor.AsyncOperations.Coroutines;

namespace Zenmetor.Plugins
{
	internal static class NextFrame
	{
		private static readonly CoroutineStarter starter = new CoroutineStarter();

		public static void Run(Action callback)
		{
			starter.StartCoroutine(RunLater(callback));
		}

		private static IEnumerator RunLater(Action callback)
		{
			yield return null;
			callback();
		}
	}
}
