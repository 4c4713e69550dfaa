/*
 * Shows one boss as a card. Init fills in the name, tier icon and image, picks the neutralized or
 * active look, sizes the card for wide or normal bosses, then fades it in. Show and Hide share one
 * alpha animation that is kept after it finishes, so fades can run again. Hide can wait before
 * starting and report when it is done. width gives the scaled card width that a parent uses for
 * layout.
 */
using System;
using UnityEngine;

public class StoryBossPlate : NUIElement
{
	private UISprite _back;
	private UITexture _image;
	private UITexture _cityBG;
	private Transform _infoBlock;
	private UILabel _label;
	private UISprite _tierIcon;
	private UILabel _neutralizedLabel;
	private UIAnimationAlphaPanel _alphaAnim;

	public static StoryBossPlate Create()
	{
		return NUIElement.Create<StoryBossPlate>();
	}

	/// <summary>
	/// Multiplied by the transform's x scale, so it reflects SetScale; read it after Init, which
	/// sets the back width.
	/// </summary>
	public float width
	{
		get
		{
			return UIUtil.GetWidth(this._back) * this.cachedTransform.localScale.x;
		}
	}

	public BossData boss { get; private set; }

	public StoryBossPlate()
	{
	}

	private void Awake()
	{
		base.GetComponent<UISprite>(ref this._back, "Back");
		base.GetComponent<UITexture>(ref this._image, "BossImage");
		base.GetComponent<UITexture>(ref this._cityBG, "CityBG");
		base.GetComponent<UILabel>(ref this._neutralizedLabel, "Neutralized");
		base.GetComponent<Transform>(ref this._infoBlock, "Info");
		Util.GetComponent<UILabel>(this._infoBlock, ref this._label, "Label");
		Util.GetComponent<UISprite>(this._infoBlock, ref this._tierIcon, "TierIcon");
		this._alphaAnim = base.gameObject.AddComponent<UIAnimationAlphaPanel>();
		this._alphaAnim.destroyOnFinish = false;
	}

	public void Init(BossData boss, bool neutralized)
	{
		this.boss = boss;
		this._label.text = Singleton<HdLocalizationManager>.Instance.Localize(boss.name);
		UIUtil.SetupTierIcon(this._tierIcon, boss.tier);
		UIUtil.SetTexture(this._image, "Bosses/" + boss.image);
		// Neutralized bosses are drawn in grayscale and keep a white city background; otherwise
		// the background takes the tier colour.
		this._image.shader = (!neutralized ? Main.Instance.Nui.effectsManager.coloredShader : Main.Instance.Nui.effectsManager.coloredGrayScaleShader);
		this._neutralizedLabel.gameObject.SetActive(neutralized);
		this._neutralizedLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_neutralized");
		this._cityBG.color = ((!neutralized) ? Main.Instance.Nui.colors.GetTierColor(boss.tier) : Color.white);
		// Wide bosses get a 592 wide back, a 395 label line width and the info block at -235;
		// normal ones get 435, 267 and -162.
		bool flag = boss.isWide;
		UIUtil.SetWidth(this._back, (!flag) ? 435 : 592);
		this._label.lineWidth = ((!flag) ? 267 : 395);
		Util.SetLocalX(this._infoBlock, (float)((!flag) ? -162 : -235));
		UIUtil.SetWidth(this._cityBG, (!flag) ? 343 : 500);
		// The city background shows the texture from 15% up and 85% tall; normal cards show only
		// the left 66% of its width, to fit their narrower 343 width.
		this._cityBG.uvRect = new Rect(0f, 0.15f, (!flag) ? 0.66f : 1f, 0.85f);
		this.Show();
	}

	public void SetScale(float scale)
	{
		Util.SetScale(this.cachedTransform, scale, scale, scale);
	}

	public void Show()
	{
		this._alphaAnim.from = 0f;
		this._alphaAnim.to = 1f;
		// Clears any callback left by an earlier Hide so a fade-in never triggers it.
		this._alphaAnim.onFinish = null;
		this._alphaAnim.duration = 0.3f;
		this._alphaAnim.delayBeforeStart = 0f;
		this._alphaAnim.Play();
	}

	public void PlayNeutralizedAnimation()
	{
		this._image.shader = Main.Instance.Nui.effectsManager.coloredGrayScaleShader;
		this._cityBG.color = Color.white;
		this._neutralizedLabel.gameObject.SetActive(true);
		// A new typing animation component is added on each call.
		UIAnimation uIAnimation = this._neutralizedLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.3f, 1f, Interpolators.EasingType.Linear);
		uIAnimation.Play();
	}

	public void Hide()
	{
		this.Hide(0f, null);
	}

	/// <summary>
	/// Fades out over 0.3 s after the given delay and calls onHidden when done; the card stays in
	/// place, only transparent.
	/// </summary>
	public void Hide(float delay, Action onHidden)
	{
		this._alphaAnim.from = 1f;
		this._alphaAnim.to = 0f;
		this._alphaAnim.duration = 0.3f;
		this._alphaAnim.onFinish = onHidden;
		this._alphaAnim.delayBeforeStart = delay;
		this._alphaAnim.Play();
	}
}
