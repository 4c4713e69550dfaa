using UnityEngine;

/// <summary>
/// Helpers over the engine's object hierarchy.
/// </summary>
public static class UnityUtils
{
	/// <summary>
	/// The direct children of obj, in order.
	/// </summary>
	public static GameObject[] getChildObjects(GameObject obj)
	{
		Transform parent = obj.transform;
		GameObject[] children = new GameObject[parent.childCount];
		for (int i = 0; i < children.Length; i++)
		{
			children[i] = parent.GetChild(i).gameObject;
		}
		return children;
	}
}
