// Stand-in for the UI widget library's (NGUI 2.x) atlas sprite, with the studio's fill amount:
// keeps the atlas, sprite name and fill as set; nothing is drawn.
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField]
	private UIAtlas mAtlas;

	[SerializeField]
	private string mSpriteName;

	[SerializeField]
	private float mFillAmount = 1f;

	/// <summary>
	/// The studio's flag for drawing the sprite in greyscale; kept as set.
	/// </summary>
	public bool DrawnInGrey;

	public UIAtlas atlas
	{
		get
		{
			return this.mAtlas;
		}
		set
		{
			this.mAtlas = value;
		}
	}

	public string spriteName
	{
		get
		{
			return this.mSpriteName;
		}
		set
		{
			this.mSpriteName = value;
		}
	}

	public float fillAmount
	{
		get
		{
			return this.mFillAmount;
		}
		set
		{
			this.mFillAmount = Mathf.Clamp01(value);
		}
	}

	public override Material material
	{
		get
		{
			if (base.material != null)
			{
				return base.material;
			}
			return (this.mAtlas == null) ? null : this.mAtlas.spriteMaterial;
		}
		set
		{
			base.material = value;
		}
	}

	/// <summary>
	/// Scales the sprite to its rectangle's size in the atlas.
	/// </summary>
	public override void MakePixelPerfect()
	{
		UIAtlas.Sprite sprite = (this.mAtlas == null) ? null : this.mAtlas.GetSprite(this.mSpriteName);
		if (sprite != null)
		{
			Transform t = this.cachedTransform;
			t.localScale = new Vector3(Mathf.Round(sprite.outer.width), Mathf.Round(sprite.outer.height), 1f);
		}
		base.MakePixelPerfect();
	}
}
