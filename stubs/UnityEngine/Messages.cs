// Stand-in for the engine's script messaging: finds the game's callback methods by name (any
// visibility, most derived first), calls them, logs their exceptions as the engine does, and
// finds types by name for AddComponent(string) and the prefab format.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

		// A method named `name` on `type` or its bases taking `args` parameters (-1: 0 or 1, fewest first).
		internal static MethodInfo Find(Type type, string name, int args)
		{
			(Type, string, int) key = (type, name, args);
			MethodInfo found;
			if (s_Cache.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
					{
						continue;
					}
					int n = m.GetParameters().Length;
					if (n == args || (args < 0 && n <= 1))
					{
						if (found == null || n < found.GetParameters().Length)
						{
							found = m;
						}
					}
				}
			}
			s_Cache[key] = found;
			return found;
		}

		// Calls a callback with no arguments; an IEnumerator result runs as a coroutine.
		internal static void Call(MonoBehaviour target, string name)
		{
			MethodInfo m = Find(target.GetType(), name, 0);
			if (m != null)
			{
				Invoke(target, m, null);
			}
		}

		// Calls a callback with its argument, or without it when the callback omits it.
		internal static void Call(MonoBehaviour target, string name, object arg)
		{
			MethodInfo m = Find(target.GetType(), name, 1);
			if (m != null)
			{
				Invoke(target, m, new object[] { arg });
			}
			else
			{
				Call(target, name);
			}
		}

		internal static void Invoke(MonoBehaviour target, MethodInfo m, object[] args)
		{
			try
			{
				object result = m.Invoke(target, args);
				IEnumerator routine = result as IEnumerator;
				if (routine != null && !target.m_Destroyed && target.gameObject.activeInHierarchy)
				{
					EngineHost.StartCoroutine(target, routine, null);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		// SendMessage to every script of one active object; true when one had the method.
		internal static bool SendToObject(GameObject go, string name, object value)
		{
			if (!go.activeInHierarchy)
			{
				return false;
			}
			bool received = false;
			foreach (Component c in go.ComponentList.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb == null || mb.m_Destroyed)
				{
					continue;
				}
				MethodInfo m = Find(mb.GetType(), name, -1);
				if (m == null)
				{
					continue;
				}
				received = true;
				ParameterInfo[] ps = m.GetParameters();
				Invoke(mb, m, ps.Length == 1 ? new object[] { value } : null);
			}
			return received;
		}
	}

	internal static class Types
	{
		private static readonly Dictionary<string, Type> s_Cache = new Dictionary<string, Type>();

		// A type by full or short name, searched in every loaded assembly.
		internal static Type Find(string name)
		{
			Type found = null;
			if (name == null || s_Cache.TryGetValue(name, out found))
			{
				return found;
			}
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name, false);
				if (t == null && name.IndexOf('.') < 0)
				{
					t = a.GetType("UnityEngine." + name, false);
				}
				if (t != null)
				{
					found = t;
					break;
				}
			}
			if (found == null)
			{
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try
					{
						types = a.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = e.Types;
					}
					foreach (Type t in types)
					{
						if (t != null && t.Name == name)
						{
							found = t;
							break;
						}
					}
					if (found != null)
					{
						break;
					}
				}
			}
			if (found != null)
			{
				s_Cache[name] = found;
			}
			return found;
		}
	}
}
