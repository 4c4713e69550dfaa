/*
 * Writes diffuse and rim tuning each frame to the shop-screen and bumped-specular materials, and
 * reports how many were found.
 */
using UnityEngine;

public class ShaderHelperStrength : ShaderHelper
{
	public float diffuseStrenght = 1.5f;

	public float rimStrenght = 4f;

	public float rimIntensity = 0.2f;

	protected override string[] shaderNames
	{
		get
		{
			return new string[4] { "CKZ2/Shop Screen Weapon", "CKZ2/Shop Screen Consumable", "CKZ2/Bumped Specular with LightProbes - CG - ver2", "CKZ2/Bumped Specular with LightProbes - CG - ver3 (full rim)" };
		}
	}

	public int activeMaterials
	{
		get
		{
			return (_materials != null) ? _materials.Count : 0;
		}
	}

	private void LateUpdate()
	{
		foreach (Material @material in _materials)
		{
			// diffuseStrenght also drives _ProbeStrength, rimStrenght also drives _RimPower, and
			// both time values are fixed at 1 every frame.
			material.SetFloat("_DiffuseStrenght", diffuseStrenght);
			material.SetFloat("_RimStrenght", rimStrenght);
			material.SetFloat("_ProbeStrength", diffuseStrenght);
			material.SetFloat("_RimPower", rimStrenght);
			material.SetFloat("_RimIntensity", rimIntensity);
			material.SetFloat("_Time0", 1f);
			material.SetFloat("_Time1", 1f);
		}
	}
}
