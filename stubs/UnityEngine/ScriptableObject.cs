// Stand-in for the engine's ScriptableObject: a script-held asset; Awake and OnEnable run when it
// is created.
using System;
using System.Reflection;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Call(so, "Awake");
			Call(so, "OnEnable");
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		private static void Call(ScriptableObject so, string method)
		{
			for (Type t = so.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null)
				{
					try
					{
						m.Invoke(so, null);
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException);
					}
					return;
				}
			}
		}
	}
}
