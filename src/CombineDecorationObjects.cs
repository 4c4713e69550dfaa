/*
 * Merges the meshes under this object into combined meshes once every child decoration spawner has
 * finished. Update polls each frame until all DecorationObjects children report
 * DecorationInstantiated. It then buckets the child MeshFilter objects by their renderer's
 * lightmap index and passes each bucket to one of the two combine methods, chosen by mUseAtlas.
 * Each of those methods splits the bucket again through MeshFilterUtils and pushes the first
 * directional light into the combined materials.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombineDecorationObjects : MonoBehaviour
{
	/// <summary>
	/// Set after the single merge pass, so later Update calls return at once; nothing in this class
	/// resets it.
	/// </summary>
	private bool mObjectsAreMerged;

	private Dictionary<int, List<GameObject>> mSceneObjectsAccordingToLightMap;

	/// <summary>
	/// Selects the shader-grouped path, which also builds combined normal and displacement
	/// textures, instead of the per-material path.
	/// </summary>
	public bool mUseAtlas;

	private void Awake()
	{
	}

	private void Update()
	{
		if (mObjectsAreMerged)
		{
			return;
		}
		// Starts true and is ANDed with each child's flag, so one unfinished child delays the
		// merge to a later frame; with no DecorationObjects children at all, the merge runs on the
		// first Update.
		bool flag = true;
		DecorationObjects[] componentsInChildren = base.gameObject.GetComponentsInChildren<DecorationObjects>();
		foreach (DecorationObjects decorationObjects in componentsInChildren)
		{
			flag &= decorationObjects.DecorationInstantiated;
		}
		if (!flag)
		{
			return;
		}
		MeshFilter[] componentsInChildren2 = base.gameObject.GetComponentsInChildren<MeshFilter>();
		List<GameObject> list = new List<GameObject>();
		mSceneObjectsAccordingToLightMap = new Dictionary<int, List<GameObject>>();
		for (int j = 0; j < componentsInChildren2.Length; j++)
		{
			list.Add(componentsInChildren2[j].gameObject);
		}
		// Every object with a MeshFilter must also have a Renderer, because its lightmapIndex is
		// read here; e.g. indices 2,0,2 sort to 0,2,2.
		list.Sort(delegate(GameObject x, GameObject y)
		{
			int lightmapIndex = x.renderer.lightmapIndex;
			int lightmapIndex2 = y.renderer.lightmapIndex;
			return lightmapIndex.CompareTo(lightmapIndex2);
		});
		// Each bucket holds only meshes baked into one lightmap, and that index is passed on to
		// CombineMeshFilters.
		for (int k = 0; k < list.Count; k++)
		{
			List<GameObject> value;
			mSceneObjectsAccordingToLightMap.TryGetValue(list[k].renderer.lightmapIndex, out value);
			if (value == null)
			{
				mSceneObjectsAccordingToLightMap.Add(list[k].renderer.lightmapIndex, new List<GameObject>());
			}
			mSceneObjectsAccordingToLightMap[list[k].renderer.lightmapIndex].Add(list[k]);
		}
		foreach (KeyValuePair<int, List<GameObject>> item in mSceneObjectsAccordingToLightMap)
		{
			if (mUseAtlas)
			{
				CombineObjectsByCreatingAtlas(item.Key, item.Value, true);
			}
			else
			{
				CombineObjectsWithoutAtlas(item.Key, item.Value, true);
			}
		}
		mObjectsAreMerged = true;
		mSceneObjectsAccordingToLightMap.Clear();
	}

	/// <summary>
	/// Makes one combined mesh per material group from MeshFilterUtils.GroupObjectsBasedOnMaterial
	/// and parents it under this transform. With a directional light present, its position (w = 0)
	/// and its color (alpha 1) go into _LightPosition and _ColorTint.
	/// </summary>
	public void CombineObjectsWithoutAtlas(int lightMapIndex, List<GameObject> allObjects, bool addCollider)
	{
		Dictionary<string, List<GameObject>> dictionary = MeshFilterUtils.GroupObjectsBasedOnMaterial(allObjects);
		Light[] array = Object.FindObjectsOfType(typeof(Light)) as Light[];
		Light light = null;
		if (array.Length > 0)
		{
			// Takes the first directional light found; if there is none, light stays null and the
			// material vectors are skipped.
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i].type == LightType.Directional)
				{
					light = array[i];
					break;
				}
			}
		}
		foreach (KeyValuePair<string, List<GameObject>> item in dictionary)
		{
			GameObject gameObject = MeshFilterUtils.CombineMeshFilters(lightMapIndex, item.Value, true, base.gameObject.transform, true);
			Renderer component = gameObject.GetComponent<Renderer>();
			if (component != null && component.material != null && light != null)
			{
				component.material.SetVector("_LightPosition", new Vector4(light.gameObject.transform.position.x, light.gameObject.transform.position.y, light.gameObject.transform.position.z));
				component.material.SetVector("_ColorTint", new Vector4(light.color.r, light.color.g, light.color.b, 1f));
			}
		}
	}

	/// <summary>
	/// Same flow as CombineObjectsWithoutAtlas, but groups by shader and also sets _NormalMap and
	/// _DisplacementMap from textures combined across each group, even when no directional light
	/// exists.
	/// </summary>
	public void CombineObjectsByCreatingAtlas(int lightMapIndex, List<GameObject> allObjects, bool addCollider)
	{
		Dictionary<string, List<GameObject>> dictionary = MeshFilterUtils.GroupObjectsBasedOnShader(allObjects);
		Light[] array = Object.FindObjectsOfType(typeof(Light)) as Light[];
		Light light = null;
		if (array.Length > 0)
		{
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i].type == LightType.Directional)
				{
					light = array[i];
					break;
				}
			}
		}
		foreach (KeyValuePair<string, List<GameObject>> item in dictionary)
		{
			GameObject gameObject = MeshFilterUtils.CombineMeshFilters(lightMapIndex, item.Value, true, base.gameObject.transform, true);
			Texture2D combinedTextureByName = MeshFilterUtils.GetCombinedTextureByName("_NormalMap", item.Value);
			Texture2D combinedTextureByName2 = MeshFilterUtils.GetCombinedTextureByName("_DisplacementMap", item.Value);
			Renderer component = gameObject.GetComponent<Renderer>();
			if (component != null && component.material != null)
			{
				if (light != null)
				{
					component.material.SetVector("_LightPosition", new Vector4(light.gameObject.transform.position.x, light.gameObject.transform.position.y, light.gameObject.transform.position.z));
					component.material.SetVector("_ColorTint", new Vector4(light.color.r, light.color.g, light.color.b, 1f));
				}
				component.material.SetTexture("_NormalMap", combinedTextureByName);
				component.material.SetTexture("_DisplacementMap", combinedTextureByName2);
			}
		}
	}
}
