/*
 * Empty MonoBehaviour that CoroutineStarter uses to run its coroutines.
 */
using UnityEngine;

namespace Zenmetor.AsyncOperations.Coroutines.Internals
{
	internal class CoroutineHost : MonoBehaviour
	{
	}
}
