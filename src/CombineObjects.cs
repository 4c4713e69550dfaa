/*
 * Combines the meshes under this object once, during Awake. Child MeshFilter objects are bucketed
 * by their renderer's lightmap index, and each bucket is split by material through MeshFilterUtils
 * and merged into one mesh per material under this transform.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombineObjects : MonoBehaviour
{
	private Dictionary<int, List<GameObject>> mSceneObjects;

	private void Awake()
	{
		mSceneObjects = new Dictionary<int, List<GameObject>>();
		MeshFilter[] componentsInChildren = base.gameObject.GetComponentsInChildren<MeshFilter>();
		List<GameObject> list = new List<GameObject>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			list.Add(componentsInChildren[i].gameObject);
		}
		// Each object with a MeshFilter needs a Renderer, since lightmapIndex is read from it.
		list.Sort(delegate(GameObject x, GameObject y)
		{
			int lightmapIndex = x.renderer.lightmapIndex;
			int lightmapIndex2 = y.renderer.lightmapIndex;
			return lightmapIndex.CompareTo(lightmapIndex2);
		});
		for (int j = 0; j < list.Count; j++)
		{
			List<GameObject> value;
			mSceneObjects.TryGetValue(list[j].renderer.lightmapIndex, out value);
			if (value == null)
			{
				mSceneObjects.Add(list[j].renderer.lightmapIndex, new List<GameObject>());
			}
			mSceneObjects[list[j].renderer.lightmapIndex].Add(list[j]);
		}
		ExecuteScript();
	}

	private void Update()
	{
	}

	private void ExecuteScript()
	{
		foreach (KeyValuePair<int, List<GameObject>> mSceneObject in mSceneObjects)
		{
			CombineListOfObjects(mSceneObject.Key, mSceneObject.Value);
		}
	}

	private void CombineListOfObjects(int lightMapIndex, List<GameObject> objectList)
	{
		Dictionary<string, List<GameObject>> dictionary = MeshFilterUtils.GroupObjectsBasedOnMaterial(objectList);
		foreach (KeyValuePair<string, List<GameObject>> item in dictionary)
		{
			// Passes false as the last argument and sets no light or texture properties on the
			// result.
			MeshFilterUtils.CombineMeshFilters(lightMapIndex, item.Value, true, base.gameObject.transform, false);
		}
	}
}
