/*
 * Supplies a MonoBehaviour to host routines, with Release to end its use.
 */
using UnityEngine;

namespace Zenmetor.PushNotifications.Routining
{
	public interface IMonoBehaviourProvider
	{
		MonoBehaviour monoBehaviour { get; }

		void Release();
	}
}
