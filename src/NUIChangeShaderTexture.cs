/*
 * Replaces a UITexture's material directly, unlike the override used for sprites and labels. It
 * remembers the previous material so Release can put it back before the base class drops the cache
 * reference.
 */
using UnityEngine;

public class NUIChangeShaderTexture : NUIChangeShader
{
	private UITexture _uiTexture;

	/// <summary>
	/// Holds the material in place before Init so Release can restore exactly that one.
	/// </summary>
	private Material _prevMaterial;

	public NUIChangeShaderTexture Init(UITexture uiTexture, string materialName)
	{
		return Init(uiTexture, GetOrCreateMaterial(materialName, uiTexture.mainTexture));
	}

	public NUIChangeShaderTexture Init(UITexture uiTexture, Material material, bool useCache)
	{
		// Without the cache the passed material is assigned as is and no reference count changes.
		return Init(uiTexture, (!useCache) ? material : GetOrCreateMaterial(material, uiTexture.mainTexture));
	}

	public NUIChangeShaderTexture Init(UITexture uiTexture, Material material_)
	{
		_uiTexture = uiTexture;
		material = material_;
		// Must be read before the assignment below or the original material would be lost.
		_prevMaterial = _uiTexture.material;
		_uiTexture.material = material;
		return this;
	}

	protected override void Release()
	{
		if (_uiTexture != null)
		{
			// Restores the earlier material unless the texture widget is already gone.
			_uiTexture.material = _prevMaterial;
		}
		base.Release();
	}
}
