/*
 * Lets any thread queue callbacks that run on the main thread. A coroutine started in the
 * constructor drains the queue once per frame, and a call made on the main thread runs at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Threading;

using Zenmetor.AsyncOperations.Coroutines;

namespace Zenmetor.AsyncOperations
{
	public class MainThreadCallbackPump : IMainThreadCallbackPump
	{
		private Thread _mainThread;

		private IList<Action> _callbacks = new List<Action>();
		private IList<Action> _callbacksInProgress = new List<Action>();

		public MainThreadCallbackPump(ICoroutineStarter host)
		{
			// The constructing thread is taken as the main thread, so the pump must be created
			// there.
			_mainThread = Thread.CurrentThread;
			host.StartCoroutine(CallbackPump());
		}

		private IEnumerator CallbackPump()
		{
			while (true)
			{
				//copy all enqueued things to local queue, to allow invocation of things that are enqueueing callbacks
				lock (_callbacks)
				{
					for (int i = 0; i < _callbacks.Count; i++)
					{
						_callbacksInProgress.Add(_callbacks[i]);
					}
					_callbacks.Clear();
				}

				for (int i = 0; i < _callbacksInProgress.Count; i++)
				{
					try
					{
						// An exception from one callback is caught and discarded, so the rest of
						// the batch still runs.
						_callbacksInProgress[i]();
					}
					catch (Exception)
					{
					}
				}
				_callbacksInProgress.Clear();
				yield return null;
			}
		}

		public void CallOnMainThread(Action callback)
		{
			if (_mainThread == Thread.CurrentThread)
			{
				callback();
				return;
			}

			lock (_callbacks)
			{
				if (callback != null)
				{
					_callbacks.Add(callback);
				}
			}
		}
	}
}
