using UnityEngine;

/// <summary>
/// Re-binds the materials of objects loaded from bundles to the game's own copy of each shader,
/// found by name.
/// </summary>
public class HdShaderManager : Singleton<HdShaderManager>
{
	public void ApplyShaders_r(GameObject root)
	{
		if (root == null)
		{
			return;
		}
		foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
		{
			foreach (Material material in renderer.sharedMaterials)
			{
				if (material == null || material.shader == null)
				{
					continue;
				}
				Shader shader = Shader.Find(material.shader.name);
				if (shader != null)
				{
					material.shader = shader;
				}
			}
		}
	}
}
