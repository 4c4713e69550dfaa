/*
 * Applies an override material to a UILabelCustom and clears it again on release, after which the
 * base class drops any cache reference.
 */
using UnityEngine;

public class NUIChangeShaderLabel : NUIChangeShader
{
	private UILabelCustom _label;

	public NUIChangeShaderLabel Init(UILabelCustom label, string materialName)
	{
		return Init(label, GetOrCreateMaterial(materialName, label.mainTexture));
	}

	public NUIChangeShaderLabel Init(UILabelCustom label, Material material, bool useCache)
	{
		// With useCache false the given material is used as is, so no reference is counted for it.
		return Init(label, (!useCache) ? material : GetOrCreateMaterial(material, label.mainTexture));
	}

	public NUIChangeShaderLabel Init(UILabelCustom label, Material material_)
	{
		_label = label;
		material = material_;
		// The label draws with overrideMaterial until Release sets it back to null.
		_label.overrideMaterial = material_;
		return this;
	}

	protected override void Release()
	{
		// The label may already be destroyed when this runs from OnDestroy, hence the null check.
		if (_label != null)
		{
			_label.overrideMaterial = null;
		}
		base.Release();
	}
}
