/*
 * Base for components that collect the materials whose shader name is listed in the subclass's
 * shaderNames, searching every renderer under this object, inactive ones included, so subclasses
 * can set properties on them.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ShaderHelper : MonoBehaviour
{
	protected abstract string[] shaderNames { get; }

	protected List<Material> _materials = new List<Material>();

	protected virtual void Start()
	{
		RefreshMaterialsList();
	}

	public void RefreshMaterialsList()
	{
		_materials.Clear();
		Renderer[] componentsInChildren = GetComponentsInChildren<Renderer>(true);
		foreach (Renderer renderer in componentsInChildren)
		{
			// Renderer.materials gives this renderer its own material instances, so later property
			// changes stay on these renderers.
			Material[] materials = renderer.materials;
			foreach (Material material in materials)
			{
				if (System.Array.IndexOf(shaderNames, material.shader.name) > -1)
				{
					_materials.Add(material);
				}
			}
		}
	}
}
