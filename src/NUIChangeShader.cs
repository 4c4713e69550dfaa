/*
 * Swaps the material of a UI sprite, label or texture by adding a component that owns the
 * override, with one subclass per widget kind. The Apply overloads pick that subclass. Name and
 * Material overloads share copies through a static cache keyed by source material and texture,
 * counted by references. Shader overloads build a new material and skip the cache. Only one such
 * component lives on a game object: adding a new one reverts the others, and Revert or destruction
 * releases the cache reference exactly once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class NUIChangeShader : MonoBehaviour
{
	/// <summary>
	/// Tracks how many components currently share one cached material copy.
	/// </summary>
	public class MaterialRefCount
	{
		public Material material;

		public int refs;

		public MaterialRefCount(Material mat)
		{
			material = mat;
			refs = 1;
		}
	}

	public Material material;

	private string _materialName;

	private Texture _texture;

	/// <summary>
	/// Only set when a material came through the cache, so Release decrements counts only for
	/// cached materials.
	/// </summary>
	private KeyValuePair<Material, Texture>? _materialKey;

	private bool _released;

	/// <summary>
	/// Static, so every component in the process shares copies when they use the same source
	/// material and widget texture.
	/// </summary>
	private static Dictionary<KeyValuePair<Material, Texture>, MaterialRefCount> _materials = new Dictionary<KeyValuePair<Material, Texture>, MaterialRefCount>();

	public static NUIChangeShader Apply(UISpriteCustom sprite, string materialName)
	{
		return sprite.gameObject.AddComponent<NUIChangeShaderSprite>().Init(sprite, materialName);
	}

	public static NUIChangeShader Apply(UISpriteCustom sprite, Material sourceMaterial)
	{
		// Passing a Material goes through the cache, so widgets with the same texture reuse one
		// copy instead of the source itself.
		return sprite.gameObject.AddComponent<NUIChangeShaderSprite>().Init(sprite, sourceMaterial, true);
	}

	public static NUIChangeShader Apply(UISpriteCustom sprite, Shader shader)
	{
		// Shader overloads pass a fresh material straight to Init, so it never enters the cache or
		// its counts.
		return sprite.gameObject.AddComponent<NUIChangeShaderSprite>().Init(sprite, Util.NewMaterial(sprite.material, shader));
	}

	public static NUIChangeShader Apply(UILabelCustom label, string materialName)
	{
		return label.gameObject.AddComponent<NUIChangeShaderLabel>().Init(label, materialName);
	}

	public static NUIChangeShader Apply(UILabelCustom label, Material sourceMaterial)
	{
		return label.gameObject.AddComponent<NUIChangeShaderLabel>().Init(label, sourceMaterial, true);
	}

	public static NUIChangeShader Apply(UILabelCustom label, Shader shader)
	{
		return label.gameObject.AddComponent<NUIChangeShaderLabel>().Init(label, Util.NewMaterial(label.material, shader));
	}

	public static NUIChangeShader Apply(UITexture uiTexture, string materialName)
	{
		return uiTexture.gameObject.AddComponent<NUIChangeShaderTexture>().Init(uiTexture, materialName);
	}

	public static NUIChangeShader Apply(UITexture uiTexture, Material sourceMaterial)
	{
		return uiTexture.gameObject.AddComponent<NUIChangeShaderTexture>().Init(uiTexture, sourceMaterial, true);
	}

	public static NUIChangeShader Apply(UITexture uiTexture, Shader shader)
	{
		return uiTexture.gameObject.AddComponent<NUIChangeShaderTexture>().Init(uiTexture, Util.NewMaterial(uiTexture.material, shader));
	}

	/// <summary>
	/// Dispatches on the runtime widget type; a widget that is none of the three kinds gets null
	/// and no component.
	/// </summary>
	public static NUIChangeShader Apply(UIWidget widget, string materialName)
	{
		if (widget is UISpriteCustom)
		{
			return Apply(widget as UISpriteCustom, materialName);
		}
		if (widget is UILabelCustom)
		{
			return Apply(widget as UILabelCustom, materialName);
		}
		if (widget is UITexture)
		{
			return Apply(widget as UITexture, materialName);
		}
		return null;
	}

	public static NUIChangeShader Apply(UIWidget widget, Material sourceMaterial)
	{
		if (widget is UISpriteCustom)
		{
			return Apply(widget as UISpriteCustom, sourceMaterial);
		}
		if (widget is UILabelCustom)
		{
			return Apply(widget as UILabelCustom, sourceMaterial);
		}
		if (widget is UITexture)
		{
			return Apply(widget as UITexture, sourceMaterial);
		}
		return null;
	}

	public static NUIChangeShader Apply(UIWidget widget, Shader shader)
	{
		if (widget is UISpriteCustom)
		{
			return Apply(widget as UISpriteCustom, shader);
		}
		if (widget is UILabelCustom)
		{
			return Apply(widget as UILabelCustom, shader);
		}
		if (widget is UITexture)
		{
			return Apply(widget as UITexture, shader);
		}
		return null;
	}

	/// <summary>
	/// AddComponent runs Awake before the caller's Init, so earlier components restore their
	/// widgets first and the new override is applied last.
	/// </summary>
	private void Awake()
	{
		NUIChangeShader[] components = base.gameObject.GetComponents<NUIChangeShader>();
		NUIChangeShader[] array = components;
		foreach (NUIChangeShader nUIChangeShader in array)
		{
			if (nUIChangeShader != this)
			{
				nUIChangeShader.Revert();
			}
		}
	}

	protected Material GetOrCreateMaterial(string materialName, Texture texture)
	{
		return GetOrCreateMaterial(Resources.Load(materialName) as Material, texture);
	}

	/// <summary>
	/// The texture is part of the key because each copy has its own mainTexture; two sprites on one
	/// atlas with the same source get one copy with refs 2.
	/// </summary>
	protected Material GetOrCreateMaterial(Material sourceMaterial, Texture texture)
	{
		_materialKey = new KeyValuePair<Material, Texture>(sourceMaterial, texture);
		MaterialRefCount value;
		_materials.TryGetValue(_materialKey.Value, out value);
		Material material;
		if (value != null)
		{
			value.refs++;
			material = value.material;
		}
		else
		{
			// On a miss the source is copied so changing mainTexture leaves the shared source
			// material untouched.
			material = new Material(sourceMaterial);
			material.mainTexture = texture;
			_materials.Add(_materialKey.Value, new MaterialRefCount(material));
		}
		return material;
	}

	/// <summary>
	/// Dropping to zero references removes the dictionary entry, so the next request builds a fresh
	/// copy.
	/// </summary>
	protected virtual void Release()
	{
		if (_materialKey.HasValue)
		{
			MaterialRefCount value;
			_materials.TryGetValue(_materialKey.Value, out value);
			value.refs--;
			if (value.refs <= 0)
			{
				_materials.Remove(_materialKey.Value);
			}
		}
		material = null;
		// Marks the component released so OnDestroy after a Revert does not decrement the count a
		// second time.
		_released = true;
	}

	private void OnDestroy()
	{
		if (!_released)
		{
			Release();
		}
	}

	/// <summary>
	/// Releases if needed and then destroys this component; Awake of a newer component calls it on
	/// older ones.
	/// </summary>
	public void Revert()
	{
		if (!_released)
		{
			Release();
		}
		UnityEngine.Object.Destroy(this);
	}
}
