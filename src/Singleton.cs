using System;
using UnityEngine;

/// <summary>
/// Lazily created, process-wide instance of a plain class. The engine object helpers are here so
/// that subclasses can call them unqualified, as a component would.
/// </summary>
public class Singleton<T> where T : class, new()
{
	private static T mInstance;

	public static T Instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new T();
			}
			return mInstance;
		}
	}

	/// <summary>
	/// True once Instance has been read; reading Exists does not create the instance.
	/// </summary>
	public static bool Exists
	{
		get
		{
			return mInstance != null;
		}
	}

	protected static UnityEngine.Object Instantiate(UnityEngine.Object original)
	{
		return UnityEngine.Object.Instantiate(original);
	}

	protected static void Destroy(UnityEngine.Object obj)
	{
		UnityEngine.Object.Destroy(obj);
	}

	protected static UnityEngine.Object FindObjectOfType(Type type)
	{
		return UnityEngine.Object.FindObjectOfType(type);
	}
}
