/*
 * Feeds the shop-screen weapon and consumable materials their lighting each frame: the tuning
 * fields plus the direction, color and intensity of two assigned lights. SetTime and SetColor
 * write other properties on demand. LateUpdate does not overwrite those, so they persist until set
 * again.
 */
using UnityEngine;

public class ShaderHelperShopScreen : ShaderHelper
{
	public Light light01;

	public Light light02;

	public float diffuseStrenght = 1.5f;

	public float rimStrenght = 4f;

	public float rimPower = 10f;

	public float specularStrenght = 2f;

	public float specularPower = 30f;

	public float environmentStrenght = 2f;

	public float adjustmentOffset = 0.1f;

	protected override string[] shaderNames
	{
		get
		{
			return new string[2] { "CKZ2/Shop Screen Weapon", "CKZ2/Shop Screen Consumable" };
		}
	}

	private void LateUpdate()
	{
		// Both lights must be assigned; their values are read once per frame and shared by all
		// materials.
		Vector3 forward = light01.transform.forward;
		Color color = light01.light.color;
		float intensity = light01.intensity;
		Vector3 forward2 = light02.transform.forward;
		Color color2 = light02.light.color;
		float intensity2 = light02.intensity;
		foreach (Material @material in _materials)
		{
			material.SetFloat("_DiffuseStrenght", diffuseStrenght);
			material.SetFloat("_RimStrenght", rimStrenght);
			material.SetFloat("_RimPower", rimPower);
			material.SetFloat("_SpecularStrenght", specularStrenght);
			material.SetFloat("_SpecularPower", specularPower);
			material.SetFloat("_EnvStrenght", environmentStrenght);
			material.SetFloat("_AdjustmentOffset", adjustmentOffset);
			material.SetVector("_LightDir1", new Vector4(forward.x, forward.y, forward.z, 0f));
			material.SetColor("_LightColor1", color);
			material.SetFloat("_LightIntensity1", intensity);
			material.SetVector("_LightDir2", new Vector4(forward2.x, forward2.y, forward2.z, 0f));
			material.SetColor("_LightColor2", color2);
			material.SetFloat("_LightIntensity2", intensity2);
		}
	}

	public void SetTime(float time0, float time1)
	{
		foreach (Material @material in _materials)
		{
			material.SetFloat("_Time0", time0);
			material.SetFloat("_Time1", time1);
		}
	}

	public void SetColor(Color c)
	{
		// Reaches only the materials gathered at the last RefreshMaterialsList; materials found
		// later need another call.
		_materials.ForEach(delegate(Material m)
		{
			m.SetColor("_Color", c);
		});
	}
}
