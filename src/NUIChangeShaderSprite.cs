/*
 * Applies an override material to a UISpriteCustom and clears it on release, handing cache
 * bookkeeping to the base class.
 */
using UnityEngine;

public class NUIChangeShaderSprite : NUIChangeShader
{
	private UISpriteCustom _sprite;

	public NUIChangeShaderSprite Init(UISpriteCustom sprite, string materialName)
	{
		return Init(sprite, GetOrCreateMaterial(materialName, sprite.mainTexture));
	}

	public NUIChangeShaderSprite Init(UISpriteCustom sprite, Material material, bool useCache)
	{
		// A false useCache bypasses the shared cache, so Release later has no key to decrement.
		return Init(sprite, (!useCache) ? material : GetOrCreateMaterial(material, sprite.mainTexture));
	}

	public NUIChangeShaderSprite Init(UISpriteCustom sprite, Material material_)
	{
		_sprite = sprite;
		material = material_;
		// The sprite renders with the override until Release clears it, returning to its own
		// material.
		_sprite.overrideMaterial = material_;
		return this;
	}

	protected override void Release()
	{
		// Guards against the sprite being destroyed before this component.
		if (_sprite != null)
		{
			_sprite.overrideMaterial = null;
		}
		base.Release();
	}
}
