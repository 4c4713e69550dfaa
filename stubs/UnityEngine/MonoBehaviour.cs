// Stand-in for the engine's MonoBehaviour: the game's scripts. The engine's callbacks (Awake,
// OnEnable, Start, Update, ...) are found by name and called by the frame loop in EngineHost.cs;
// coroutines and Invoke are scheduled there too.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized]
		internal bool m_Awoken;

		[NonSerialized]
		internal bool m_OnEnableCalled;

		[NonSerialized]
		internal bool m_Started;

		public bool useGUILayout { get; set; }

		public static void print(object message)
		{
			Debug.Log(message);
		}

		// Lifecycle, driven by GameObject activation, enabled and Destroy.

		internal void AwakeAndEnable()
		{
			if (!m_Awoken)
			{
				m_Awoken = true;
				Messages.Call(this, "Awake");
			}
			if (enabled && !m_OnEnableCalled && !m_Destroyed && gameObject.activeInHierarchy)
			{
				m_OnEnableCalled = true;
				EngineHost.RegisterStart(this);
				Messages.Call(this, "OnEnable");
			}
		}

		internal void DisableForDeactivation()
		{
			if (m_OnEnableCalled)
			{
				m_OnEnableCalled = false;
				Messages.Call(this, "OnDisable");
			}
			EngineHost.StopCoroutines(this, null);
		}

		internal void DisableForDestroy()
		{
			DisableForDeactivation();
			EngineHost.CancelInvokes(this, null);
		}

		internal void CallDestroy()
		{
			if (m_Awoken && !m_Destroyed)
			{
				m_Awoken = false;
				Messages.Call(this, "OnDestroy");
			}
		}

		internal override void EnabledChanged()
		{
			if (!m_Awoken || m_Destroyed || !gameObject.activeInHierarchy)
			{
				return;
			}
			if (enabled && !m_OnEnableCalled)
			{
				m_OnEnableCalled = true;
				EngineHost.RegisterStart(this);
				Messages.Call(this, "OnEnable");
			}
			else if (!enabled && m_OnEnableCalled)
			{
				m_OnEnableCalled = false;
				Messages.Call(this, "OnDisable");
			}
		}

		// Coroutines

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				return null;
			}
			if (m_Destroyed || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return EngineHost.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.Find(GetType(), methodName, value != null ? 1 : 0);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			if (m_Destroyed || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			IEnumerator routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new object[] { value } : null);
			return EngineHost.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(string methodName)
		{
			EngineHost.StopCoroutines(this, methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			EngineHost.StopCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				routine.Stop();
			}
		}

		public void StopAllCoroutines()
		{
			EngineHost.StopCoroutines(this, null);
		}

		// Invoke

		public void Invoke(string methodName, float time)
		{
			EngineHost.AddInvoke(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			EngineHost.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			EngineHost.CancelInvokes(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			EngineHost.CancelInvokes(this, methodName);
		}

		public bool IsInvoking()
		{
			return EngineHost.IsInvoking(this, null);
		}

		public bool IsInvoking(string methodName)
		{
			return EngineHost.IsInvoking(this, methodName);
		}
	}
}
