// Stand-in for the engine's UnityEngine.Object: identity, naming, destroy-aware null checks,
// Instantiate (deep copy of a GameObject tree, see Cloner.cs), Destroy at the end of the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private static int s_NextId = 1;

		private string m_Name = string.Empty;

		private int m_InstanceId;

		internal bool m_Destroyed;

		public virtual string name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public HideFlags hideFlags { get; set; }

		public Object()
		{
			m_InstanceId = s_NextId++;
		}

		internal Object ShallowCopy()
		{
			return (Object)MemberwiseClone();
		}

		internal void NewIdentity()
		{
			m_InstanceId = s_NextId++;
			m_Destroyed = false;
		}

		public override int GetHashCode()
		{
			return m_InstanceId;
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return this == (Object)other;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		internal static bool IsAlive(Object o)
		{
			return (object)o != null && !o.m_Destroyed;
		}

		public static implicit operator bool(Object exists)
		{
			return IsAlive(exists);
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xAlive = IsAlive(x);
			bool yAlive = IsAlive(y);
			if (!xAlive || !yAlive)
			{
				return !xAlive && !yAlive;
			}
			return (object)x == (object)y;
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, delegate(Transform t)
			{
				t.position = position;
				t.rotation = rotation;
			});
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Instantiate(original, null);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj))
			{
				return;
			}
			EngineHost.ScheduleDestroy(obj, t);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void DestroyObject(Object obj, float t)
		{
			Destroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyNow(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!IsAlive(obj))
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				go.DestroyTree();
				return;
			}
			Transform tr = obj as Transform;
			if (tr != null)
			{
				Debug.LogError("Can't destroy Transform component of '" + tr.name + "'.");
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				c.gameObject.RemoveComponent(c);
				return;
			}
			obj.m_Destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component)
			{
				go = ((Component)target).gameObject;
			}
			if ((object)go != null)
			{
				go.transform.root.gameObject.m_DontDestroyOnLoad = true;
			}
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> result = new List<Object>();
			foreach (GameObject go in GameObject.SceneObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					result.Add(go);
				}
				foreach (Component c in go.ComponentList)
				{
					if (type.IsInstanceOfType(c))
					{
						result.Add(c);
					}
				}
			}
			// As the engine's, the array is of the type asked for, so "as T[]" takes it.
			Object[] found = typeof(Object).IsAssignableFrom(type) ? (Object[])Array.CreateInstance(type, result.Count) : new Object[result.Count];
			result.CopyTo(found);
			return found;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++)
			{
				result[i] = (T)all[i];
			}
			return result;
		}
	}
}
