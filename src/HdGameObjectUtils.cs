using UnityEngine;

/// <summary>
/// Hierarchy lookups by name.
/// </summary>
public static class HdGameObjectUtils
{
	/// <summary>
	/// The child at the given path below parent, e.g. "Top/StoreItemInfo", or null.
	/// </summary>
	public static GameObject FindChild(GameObject parent, string path)
	{
		return Util.FindChild(parent, path);
	}

	/// <summary>
	/// The first object of that name anywhere below parent, or null.
	/// </summary>
	public static GameObject FindChildRecursively(GameObject parent, string name)
	{
		return Util.FindChildInHierarchy(parent, name);
	}

	public static void AddChild(GameObject parent, GameObject child)
	{
		Util.AddChild(parent, child);
	}

	/// <summary>
	/// The object's path from its root, e.g. "Level/Covers/Cover01".
	/// </summary>
	public static string GetFullPath(Component component)
	{
		if (component == null)
		{
			return string.Empty;
		}
		string path = component.transform.name;
		for (Transform t = component.transform.parent; t != null; t = t.parent)
		{
			path = t.name + "/" + path;
		}
		return path;
	}
}
