/*
 * Exception for a cancelled async operation, with a default or a custom message.
 */
using System;

namespace Zenmetor.AsyncOperations
{
	public class AsyncOperationCancelledException : Exception
	{
		public AsyncOperationCancelledException(string message) : base(message)
		{
		}
		
		public AsyncOperationCancelledException() : base("AsyncOperation was cancelled")
		{
		}
	}
}
