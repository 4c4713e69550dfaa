// Stand-in for the engine's GameObject: a named node of the scene holding components, with
// activation (which drives Awake/OnEnable/OnDisable), tags, layers, lookups and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		// Every scene object (prefab assets are not in it), in creation order.
		private static readonly List<GameObject> s_Scene = new List<GameObject>();

		internal readonly List<Component> ComponentList = new List<Component>();

		private bool m_ActiveSelf = true;

		private string m_Tag = "Untagged";

		internal bool m_IsAsset;

		internal bool m_DontDestroyOnLoad;

		private Transform m_Transform;

		public GameObject()
			: this("New Game Object")
		{
		}

		public GameObject(string name)
			: this(name, false)
		{
		}

		public GameObject(string name, params Type[] components)
			: this(name, false)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			m_IsAsset = asset;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			ComponentList.Add(m_Transform);
			if (!asset)
			{
				s_Scene.Add(this);
			}
		}

		internal static List<GameObject> SceneObjects()
		{
			return new List<GameObject>(s_Scene);
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		// The 4.x shortcuts to a component of the object.

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Rigidbody rigidbody
		{
			get { return GetComponent<Rigidbody>(); }
		}

		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		public Light light
		{
			get { return GetComponent<Light>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return GetComponent<ParticleSystem>(); }
		}

		public ConstantForce constantForce
		{
			get { return GetComponent<ConstantForce>(); }
		}

		/// <summary>
		/// Any int is kept here, while the engine rejects a layer outside 0 to 31 with an error.
		/// </summary>
		public int layer { get; set; }

		public bool isStatic { get; set; }

		public string tag
		{
			get { return m_Tag; }
			// Any string is accepted, and null becomes "Untagged"; the engine instead fails on a
			// tag that is not defined.
			set { m_Tag = value ?? "Untagged"; }
		}

		public bool CompareTag(string tag)
		{
			// An undefined tag just gives false here; the engine also logs an error for it.
			return m_Tag == tag;
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (m_IsAsset || m_Destroyed || !m_ActiveSelf)
				{
					return false;
				}
				Transform parent = m_Transform.parent;
				return (object)parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		[Obsolete("Use activeSelf, activeInHierarchy or SetActive")]
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed)
			{
				return;
			}
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			bool now = activeInHierarchy;
			if (was != now)
			{
				ActivationChanged(now);
			}
		}

		// Runs Awake/OnEnable (or OnDisable) on the part of this tree whose activeInHierarchy changed to `now`.
		internal void ActivationChanged(bool now)
		{
			List<GameObject> affected = new List<GameObject>();
			CollectActiveSubtree(affected, now);
			foreach (GameObject go in affected)
			{
				foreach (Component c in go.ComponentList.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ((object)mb == null || mb.m_Destroyed || go.activeInHierarchy != now)
					{
						continue;
					}
					if (now)
					{
						mb.AwakeAndEnable();
					}
					else
					{
						mb.DisableForDeactivation();
					}
				}
			}
		}

		private void CollectActiveSubtree(List<GameObject> into, bool now)
		{
			into.Add(this);
			foreach (Transform child in m_Transform.Children)
			{
				if (child.gameObject.m_ActiveSelf)
				{
					child.gameObject.CollectActiveSubtree(into, now);
				}
			}
		}

		// Components

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent with an invalid type: " + componentType);
				return null;
			}
			if (componentType == typeof(Transform))
			{
				return m_Transform;
			}
			foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				RequireComponent req = (RequireComponent)a;
				foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (t != null && GetComponent(t) == null)
					{
						AddComponent(t);
					}
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			ComponentList.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null && activeInHierarchy)
			{
				mb.AwakeAndEnable();
			}
			return c;
		}

		// By class name, as the engine allows.
		public Component AddComponent(string className)
		{
			return AddComponent(Types.Find(className));
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		// Adds a component without any callback (prefab loading and cloning).
		internal Component AddComponentQuiet(Type componentType)
		{
			if (componentType == typeof(Transform))
			{
				return m_Transform;
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			ComponentList.Add(c);
			return c;
		}

		internal void RemoveComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null)
			{
				mb.DisableForDestroy();
				mb.CallDestroy();
			}
			ComponentList.Remove(c);
			c.m_Destroyed = true;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in ComponentList)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			Type t = Types.Find(type);
			return t == null ? null : GetComponent(t);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in ComponentList)
			{
				if (c is T)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> result = new List<Component>();
			foreach (Component c in ComponentList)
			{
				if (type.IsInstanceOfType(c))
				{
					result.Add(c);
				}
			}
			return result.ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			foreach (Component c in ComponentList)
			{
				if (c is T)
				{
					result.Add((T)(object)c);
				}
			}
			return result.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponents<T>());
		}

		public Component GetComponentInChildren(Type type)
		{
			foreach (Component c in Collect(type, true, false))
			{
				return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return Collect(type, true, includeInactive).ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> found = Collect(typeof(T), true, includeInactive);
			T[] result = new T[found.Count];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = (T)(object)found[i];
			}
			return result;
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponentsInChildren<T>(includeInactive));
		}

		public Component GetComponentInParent(Type type)
		{
			foreach (Component c in Collect(type, false, false))
			{
				return c;
			}
			return null;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		// Components of `type` on this object and its descendants (depth first) or its ancestors.
		private List<Component> Collect(Type type, bool down, bool includeInactive)
		{
			List<Component> result = new List<Component>();
			if (down)
			{
				CollectDown(type, includeInactive, result);
			}
			else
			{
				for (GameObject go = this; (object)go != null; go = go.m_Transform.parent == null ? null : go.m_Transform.parent.gameObject)
				{
					if (includeInactive || go.activeInHierarchy || go.m_IsAsset)
					{
						result.AddRange(go.GetComponents(type));
					}
				}
			}
			return result;
		}

		private void CollectDown(Type type, bool includeInactive, List<Component> result)
		{
			if (!includeInactive && !m_IsAsset && !activeInHierarchy)
			{
				return;
			}
			if (!includeInactive && m_IsAsset && !m_ActiveSelf)
			{
				return;
			}
			result.AddRange(GetComponents(type));
			foreach (Transform child in m_Transform.Children)
			{
				child.gameObject.CollectDown(type, includeInactive, result);
			}
		}

		// Messages

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Messages.SendToObject(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void SendMessageUpwards(string methodName)
		{
			SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, object value)
		{
			SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options)
		{
			SendMessageUpwards(methodName, null, options);
		}

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = m_Transform; (object)t != null; t = t.parent)
			{
				received |= Messages.SendToObject(t.gameObject, methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = false;
			foreach (Transform t in m_Transform.GetComponentsInChildren<Transform>(false))
			{
				received |= Messages.SendToObject(t.gameObject, methodName, parameter);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		// Lookups over the scene

		// An active object by name, or by path "a/b" from a root object ("/a" names a root object).
		public static GameObject Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			bool rootOnly = name.StartsWith("/");
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in s_Scene)
			{
				if (!go.activeInHierarchy || go.name != first || (rootOnly && (object)go.m_Transform.parent != null))
				{
					continue;
				}
				if (slash < 0)
				{
					return go;
				}
				Transform t = go.m_Transform.Find(path.Substring(slash + 1));
				if ((object)t != null && t.gameObject.activeInHierarchy)
				{
					return t.gameObject;
				}
			}
			return null;
		}

		/// <summary>
		/// An undefined tag gives null here; the engine throws a UnityException for it.
		/// </summary>
		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in s_Scene)
			{
				if (go.activeInHierarchy && go.m_Tag == tag)
				{
					return go;
				}
			}
			return null;
		}

		/// <summary>
		/// An undefined tag gives an empty array here; the engine throws a UnityException for it.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> result = new List<GameObject>();
			foreach (GameObject go in s_Scene)
			{
				if (go.activeInHierarchy && go.m_Tag == tag)
				{
					result.Add(go);
				}
			}
			return result.ToArray();
		}

		// Destroys this object, its children and their components (OnDisable, then OnDestroy).
		internal void DestroyTree()
		{
			if (m_Destroyed)
			{
				return;
			}
			List<GameObject> all = new List<GameObject>();
			CollectAll(all);
			foreach (GameObject go in all)
			{
				foreach (Component c in go.ComponentList.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ((object)mb != null)
					{
						mb.DisableForDestroy();
					}
				}
			}
			foreach (GameObject go in all)
			{
				foreach (Component c in go.ComponentList.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ((object)mb != null)
					{
						mb.CallDestroy();
					}
				}
			}
			Transform parent = m_Transform.parent;
			if ((object)parent != null)
			{
				parent.Children.Remove(m_Transform);
				m_Transform.m_Parent = null;
			}
			foreach (GameObject go in all)
			{
				foreach (Component c in go.ComponentList)
				{
					c.m_Destroyed = true;
				}
				go.m_Destroyed = true;
				s_Scene.Remove(go);
			}
		}

		internal void CollectAll(List<GameObject> into)
		{
			into.Add(this);
			foreach (Transform child in m_Transform.Children)
			{
				child.gameObject.CollectAll(into);
			}
		}

		// Makes a prefab asset tree into scene objects (used by Instantiate on the copy).
		internal void EnterScene()
		{
			List<GameObject> all = new List<GameObject>();
			CollectAll(all);
			foreach (GameObject go in all)
			{
				go.m_IsAsset = false;
				if (!s_Scene.Contains(go))
				{
					s_Scene.Add(go);
				}
			}
		}

		internal static void ClearScene()
		{
			s_Scene.Clear();
		}
	}
}
