// Stand-in for the UI widget library's (NGUI 2.x) texture widget: keeps the texture, material,
// shader and uv rectangle as set; nothing is drawn.
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField]
	private Rect mRect = new Rect(0f, 0f, 1f, 1f);

	[SerializeField]
	private Shader mShader;

	public Rect uvRect
	{
		get
		{
			return this.mRect;
		}
		set
		{
			this.mRect = value;
		}
	}

	public Shader shader
	{
		get
		{
			if (this.mShader != null)
			{
				return this.mShader;
			}
			Material mat = base.material;
			return (mat == null) ? null : mat.shader;
		}
		set
		{
			this.mShader = value;
		}
	}

	/// <summary>
	/// Scales the widget to the texture's size in pixels.
	/// </summary>
	public override void MakePixelPerfect()
	{
		Texture tex = this.mainTexture;
		if (tex != null)
		{
			Transform t = this.cachedTransform;
			t.localScale = new Vector3((float)tex.width * this.mRect.width, (float)tex.height * this.mRect.height, 1f);
		}
		base.MakePixelPerfect();
	}
}
