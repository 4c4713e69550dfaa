/*
 * NGUI sprite with a swappable material: setting overrideMaterial removes the widget from its
 * panel, clears mPanel and calls CreatePanel again so the new material takes effect.
 */
using UnityEngine;

[AddComponentMenu("NGUI/UI/Sprite Custom")]
public class UISpriteCustom : UISprite
{
	private Material _overrideMaterial;
	
	public override Material material
	{
		get
        {
			// When no override is set, the sprite's normal material is used.
			return _overrideMaterial != null ? _overrideMaterial : base.material;
        }
	}
	
    public Material overrideMaterial
    {
        get
        {
            return _overrideMaterial;
        }
		set
		{
			if (mPanel != null)
            {
                mPanel.RemoveWidget(this);
            }

            mPanel = null;
            _overrideMaterial = value;
            CreatePanel();
		}
	}
}
