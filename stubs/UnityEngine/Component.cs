// Stand-in for the engine's Component: a part of a GameObject; forwards lookups and messages to it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject
		{
			get { return m_GameObject; }
		}

		public Transform transform
		{
			get { return m_GameObject.transform; }
		}

		public override string name
		{
			get { return (object)m_GameObject == null ? base.name : m_GameObject.name; }
			set
			{
				if ((object)m_GameObject == null)
				{
					base.name = value;
				}
				else
				{
					m_GameObject.name = value;
				}
			}
		}

		// The 4.x shortcuts to a component of the object.

		public Collider collider
		{
			get { return m_GameObject.GetComponent<Collider>(); }
		}

		public Renderer renderer
		{
			get { return m_GameObject.GetComponent<Renderer>(); }
		}

		public Rigidbody rigidbody
		{
			get { return m_GameObject.GetComponent<Rigidbody>(); }
		}

		public Animation animation
		{
			get { return m_GameObject.GetComponent<Animation>(); }
		}

		public Camera camera
		{
			get { return m_GameObject.GetComponent<Camera>(); }
		}

		public Light light
		{
			get { return m_GameObject.GetComponent<Light>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return m_GameObject.GetComponent<ParticleSystem>(); }
		}

		public ConstantForce constantForce
		{
			get { return m_GameObject.GetComponent<ConstantForce>(); }
		}

		public string tag
		{
			get { return m_GameObject.tag; }
			set { m_GameObject.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return m_GameObject.CompareTag(tag);
		}

		public Component GetComponent(Type type)
		{
			return m_GameObject.GetComponent(type);
		}

		public Component GetComponent(string type)
		{
			return m_GameObject.GetComponent(type);
		}

		public T GetComponent<T>()
		{
			return m_GameObject.GetComponent<T>();
		}

		public Component[] GetComponents(Type type)
		{
			return m_GameObject.GetComponents(type);
		}

		public T[] GetComponents<T>()
		{
			return m_GameObject.GetComponents<T>();
		}

		public void GetComponents<T>(List<T> results)
		{
			m_GameObject.GetComponents<T>(results);
		}

		public Component GetComponentInChildren(Type t)
		{
			return m_GameObject.GetComponentInChildren(t);
		}

		public T GetComponentInChildren<T>()
		{
			return m_GameObject.GetComponentInChildren<T>();
		}

		public Component[] GetComponentsInChildren(Type t, bool includeInactive = false)
		{
			return m_GameObject.GetComponentsInChildren(t, includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_GameObject.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			m_GameObject.GetComponentsInChildren<T>(includeInactive, results);
		}

		public Component GetComponentInParent(Type t)
		{
			return m_GameObject.GetComponentInParent(t);
		}

		public T GetComponentInParent<T>()
		{
			return m_GameObject.GetComponentInParent<T>();
		}

		public void SendMessage(string methodName)
		{
			m_GameObject.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value)
		{
			m_GameObject.SendMessage(methodName, value);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			m_GameObject.SendMessage(methodName, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			m_GameObject.SendMessage(methodName, value, options);
		}

		public void SendMessageUpwards(string methodName)
		{
			m_GameObject.SendMessageUpwards(methodName);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			m_GameObject.SendMessageUpwards(methodName, value);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			m_GameObject.SendMessageUpwards(methodName, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			m_GameObject.SendMessageUpwards(methodName, value, options);
		}

		public void BroadcastMessage(string methodName)
		{
			m_GameObject.BroadcastMessage(methodName);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			m_GameObject.BroadcastMessage(methodName, parameter);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			m_GameObject.BroadcastMessage(methodName, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			m_GameObject.BroadcastMessage(methodName, parameter, options);
		}
	}
}
