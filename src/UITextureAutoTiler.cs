/*
 * Keeps a UITexture inset inside a back widget and feeds its shader a repeat factor. Each frame
 * the texture is resized and moved to match the back and its margins. The material's _Scale is
 * then set to the widget size divided by the texture's pixel size.
 */
using UnityEngine;

public class UITextureAutoTiler : MonoBehaviour
{
	public UIWidget back;

	[Compact]
	public Vector2 margin = new Vector2(8f, 8f);

	[Compact]
	public Vector3 shift = new Vector3(0f, 0f, -5f);

	private UITexture _texture;

	private void Awake()
	{
		_texture = base.GetComponent<UITexture>();
	}

	private void Start()
	{
		// A private copy is made so setting _Scale does not change other textures that share the
		// material.
		_texture.material = new Material(_texture.material);
		Update();
	}

	private void Update()
	{
		if (back != null)
		{
			// Margins apply on both sides: a 200-wide back with margin 8 gives a 184-wide texture.
			UIUtil.SetSize(_texture, UIUtil.GetWidth(back) - margin.x * 2f, UIUtil.GetHeight(back) - margin.y * 2f);
			Util.SetLocal(_texture.cachedTransform, back.cachedTransform.localPosition.x + shift.x, back.cachedTransform.localPosition.y + shift.y, shift.z);
		}
		// Widget size over texture pixels: 184 wide over a 64-pixel texture gives an x scale of
		// 2.875.
		_texture.material.SetVector("_Scale", new Vector4(UIUtil.GetWidth(_texture) / (float)_texture.mainTexture.width, UIUtil.GetHeight(_texture) / (float)_texture.mainTexture.height, 0f, 0f));
	}
}
