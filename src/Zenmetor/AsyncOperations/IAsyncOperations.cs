/*
 * Contracts for cancellable asynchronous operations that expose completion, any exception, and an
 * IEnumerator for step-by-step waiting. The variants add progress, a result, or both.
 * IMainThreadCallbackPump takes an Action to be run on the main thread.
 */
using System;
using System.Collections;

namespace Zenmetor.AsyncOperations
{
	public interface IAsyncOperation
	{
		bool isFinished { get; }

		void Cancel();

		IEnumerator GetEnumerator();

		Exception exception { get; }
	}

	public interface IAsyncAction<OperationProgress> : IAsyncOperation
	{
		OperationProgress progress { get; }
	}

	public interface IAsyncFunc<OperationResult> : IAsyncOperation
	{
		OperationResult result { get; }
	}

	public interface IAsyncFunc<OperationProgress, OperationResult> : IAsyncOperation
	{
		OperationProgress progress { get; }

		OperationResult result { get; }
	}

	public interface IMainThreadCallbackPump
	{
		void CallOnMainThread(Action callback);
	}
}
