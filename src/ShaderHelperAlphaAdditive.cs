/*
 * Sets glow and alpha intensity each frame on every collected alpha-additive material, optionally
 * scaled per material.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShaderHelperAlphaAdditive : ShaderHelper
{
	public float glowIntensity;

	public float alphaIntensity;

	public bool isDifferentGlow;

	public List<float> glowCoefficient;

	protected override string[] shaderNames
	{
		get
		{
			return new string[1] { "CKZ2/Alpha Additive" };
		}
	}

	private void LateUpdate()
	{
		foreach (Material @material in _materials)
		{
			// Uses glowCoefficient at the material's list index when isDifferentGlow is on and the
			// list reaches that index, else 1; e.g. glowIntensity 2 with coefficient 0.5 gives 1.
			float num = ((!isDifferentGlow || glowCoefficient == null || _materials.IndexOf(material) >= glowCoefficient.Count) ? 1f : glowCoefficient[_materials.IndexOf(material)]);
			material.SetFloat("_GlowIntensity", glowIntensity * num);
			material.SetFloat("_AlphaIntensity", alphaIntensity * num);
		}
	}
}
