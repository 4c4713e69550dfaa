/*
 * Starts an IEnumerator as a coroutine and returns a handle as an object.
 */
using System.Collections;

namespace Zenmetor.AsyncOperations.Coroutines
{
	public interface ICoroutineStarter
	{
		object StartCoroutine(IEnumerator enumerator);
	}
}
