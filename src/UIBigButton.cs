/*
 * Large button built from named child parts looked up in Awake: a back sprite, a side line sprite,
 * a tiled texture, four labels and a sale line. SetSize lays out the parts from width and height
 * and sizes the collider. SetText places the labels in a 2x2 grid relative to the back, and
 * SetStyle colours the back and line and dims the labels for the disabled style. Each of these
 * first stops and clears running appear animations, because PlayAppearAnimation adds components
 * that fade and scale the same parts. Pressing swaps the back's shader to brighten it, and
 * releasing reverts it.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIBigButton : UIBaseButton
{
    public enum Style
    {
        Normal, 		
        Positive, 		
        Negative, 		
        Disabled, 		
        Misc, 			
        Swap 			
    }

    public const float defaultWidth = 600;
    public const float defaultHeight = 168;

    public Style defaultStyle;

    public float width = defaultWidth;
    public float height = defaultHeight;

    private UISprite _back;
    private UILabel _label1;
    private UILabel _label2;
    private UILabel _label3;
    private UILabel _label4;

    private UISpriteCustom _saleLine;
    private UISprite _line;
    private UITexture _tiles;

    [Compact]
    public Vector2 additionalColliderSize;

    private List<NUIChangeShader> _changedShaders = new List<NUIChangeShader>();
	/// <summary>
	/// Collects the animation components added by PlayAppearAnimation, so they can be played,
	/// queried and stopped together.
	/// </summary>
	private UIAnimationList _anims = new UIAnimationList(16);
		
    public UILabel label1
    {
        get { return _label1; }
    }

    public UILabel label2
    {
        get { return _label2; }
    }

    public UILabel label3
    {
        get { return _label3; }
    }

    public UILabel label4
    {
        get { return _label4; }
    }

    public void SetWidth(float w)
    {
        SetSize(w, height);
    }

    public void SetHeight(float h)
    {
        SetSize(width, h);
    }

    protected override void Awake()
    {
        base.Awake();

        GetComponent(ref _back, "Back");
        GetComponent(ref _label1, "Label1");
        GetComponent(ref _label2, "Label2");
        GetComponent(ref _label3, "Label3");
        GetComponent(ref _label4, "Label4");
        GetComponent(ref _line, "Line");
        GetComponent(ref _saleLine, "SaleLine");
        GetComponent(ref _tiles, "Tiles");

        // Copying the material means the _Scale set in SetSize affects only this button's tiles,
        // not others that share the material.
        _tiles.material = new Material(_tiles.material);

        SetSize(width, height);
        SetStyle(defaultStyle);    
    }

    public void SetStyle(Style style)
    {
		_anims.StopAndClear();
        UIColors colors = Main.Instance.Nui.colors;
        switch (style)
        {
            case Style.Normal: SetColors(colors.mainButtonNormal, colors.mainButtonNormal); break;
            case Style.Positive: SetColors(colors.mainButtonPositive, colors.mainButtonPositive); break;
            case Style.Negative: SetColors(colors.mainButtonNegative, colors.mainButtonNegative); break;
            case Style.Disabled: SetColors(colors.mainButtonDisabled, colors.mainButtonDisabled); break;
            case Style.Misc: SetColors(colors.mainButtonMisc, colors.mainButtonMisc); break;
            case Style.Swap: SetColors(colors.mainButtonSwap, colors.mainButtonSwap); break;
        }
        // The disabled style shows labels at 0.3 alpha; every other style shows them fully opaque.
        _label1.alpha = style != Style.Disabled ? 1 : 0.3f;
        _label2.alpha = style != Style.Disabled ? 1 : 0.3f;
        _label3.alpha = style != Style.Disabled ? 1 : 0.3f;
        _label4.alpha = style != Style.Disabled ? 1 : 0.3f;
    }

    private void SetColors(Color back, Color line)
    {
        _back.color = back;
        // The line gets the back colour doubled, so it is brighter: normal grey at about 0.62 per
        // channel becomes about 1.24.
        _line.color = back * 2;
    }

    public virtual void SetSize(float width, float height)
    {
		_anims.StopAndClear();
        this.width = width;
        this.height = height;
        // lineW is half the line sprite's width plus 4; for example, a 24-wide line gives 16.
        float lineW = UIUtil.GetWidth(_line) / 2 + 4;
        
        // The line sits at the left edge, -width/2. The back is narrowed by lineW and shifted
        // right by lineW: with width 600 and lineW 16, the line is at -300 and the back is 584
        // wide at x 16.
        Util.SetLocal(_line.cachedTransform, -width / 2, 0, 0);
        UIUtil.SetSize(_back, width - lineW, height);
        Util.SetLocal(_back.cachedTransform, lineW, 0, 0);

        // The tiles are inset 16 from the back on each axis: 568x152 for the default 600x168 with
        // lineW 16.
        UIUtil.SetSize(_tiles, UIUtil.GetWidth(_back) -16, UIUtil.GetHeight(_back) - 16);
        
        Util.SetLocal(_tiles.cachedTransform, lineW, 0, -5f);
        // _Scale receives the tile area divided by the texture's pixel size, for example 568/64 =
        // 8.875 on x.
        _tiles.material.SetVector("_Scale", new Vector4(UIUtil.GetWidth(_tiles) / _tiles.mainTexture.width, UIUtil.GetHeight(_tiles) / _tiles.mainTexture.height, 0, 0));

        // The line is kept 8 shorter than the button.
        UIUtil.SetHeight(_line, height - 8);
        
		// The collider covers the full width and height plus additionalColliderSize, with zero
		// depth.
		boxCollider.size = new Vector3(width + additionalColliderSize.x, height + additionalColliderSize.y, 0);
    }

    public virtual void SetText(string text1, string text2, string text3, string text4)
    {
		_anims.StopAndClear();
        _label1.text = text1;
        _label2.text = text2;
        _label3.text = text3;
        _label4.text = text4;

        // Labels 1 and 2 sit a quarter width right of the back's x, and labels 3 and 4 a quarter
        // width left, in rows at y 25 and -45. With width 600 and the back at 16, that gives x 166
        // and -134. The positions use the width at call time, so a later SetSize does not move the
        // labels.
        Util.SetLocal(_label1.cachedTransform, _back.cachedTransform.localPosition.x + width / 4f, 25, -10);
        Util.SetLocal(_label2.cachedTransform, _back.cachedTransform.localPosition.x + width / 4f, -45, -10);
        Util.SetLocal(_label3.cachedTransform, _back.cachedTransform.localPosition.x - width / 4f, 25, -10);
        Util.SetLocal(_label4.cachedTransform, _back.cachedTransform.localPosition.x - width / 4f, -45, -10);

        // The sale line takes label4's spot, at z -15.
        Util.SetLocal(_saleLine.cachedTransform, _back.cachedTransform.localPosition.x - width / 4f, -45, -15);
    }

    public void FitSizeToText()
    {
        // Width is label1's text width plus 100, never below 600, and height goes back to 168.
        float w = UIUtil.GetTextSize(_label1).x + 100;
        SetSize(Mathf.Max(w, defaultWidth), defaultHeight);
    }

    protected override void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            // Each press adds one shader change. Release reverts every collected change and clears
            // the list, so repeated presses without a release are all undone at once. The
            // brightening applies even while disabled, because the disabled check lives only in
            // the base.
            NUIChangeShader app = NUIChangeShader.Apply(_back, Main.Instance.Nui.effectsManager.selfLumShader);
            app.material.SetFloat("_Multiplier", 1.5f);
            _changedShaders.Add(app);

        }
        else
        {
			foreach (NUIChangeShader app in _changedShaders)
			{
                app.Revert();
            }

            _changedShaders.Clear();
        }

        base.OnPress(isPressed);
    }

	public bool IsPlaying ()
	{
		return _anims.IsPlaying();
	}

    public void PlayAppearAnimation(float delay)
    {
        // An inactive button skips the animation entirely, and any running animations are left as
        // they are.
        if (!gameObject.activeSelf)
        {
            return;
        }

        const float minScale = 0.001f;

		_anims.StopAndClear();

		// The fade covers the children, including inactive ones.
		UIAnimationAlpha a = gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1, delay, 0.1f, Interpolators.EasingType.BackIn);
		a.animateChildren = true;
		a.includeInactive = true;
		_anims.Add(a);
		
		// The back and tiles start from (minScale, 1), while the line at the end starts from (1,
		// minScale). All three grow to full size over 0.2 seconds.
		_anims.Add(_back.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(minScale, 1f), Vector2.one, delay, 0.2f, Interpolators.EasingType.Linear));
		_anims.Add(_tiles.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(minScale, 1f), Vector2.one, delay, 0.2f, Interpolators.EasingType.Linear));

        // label1 is always animated; labels 2 to 4 only when active. Typing starts at delay+0.1,
        // and distortion at delay+0.2.
        _anims.Add(_label1.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.1f, 0.3f, Interpolators.EasingType.Linear));
        // The typing, alpha and scale animations are added as new components on every call,
        // whereas the distortion component is reused if already present.
        _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_label1.gameObject)).Setup(delay + 0.2f, 0.3f, Interpolators.EasingType.Linear));

        if (_label2.gameObject.activeSelf)
        {
           _anims.Add(_label2.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.1f, 0.3f, Interpolators.EasingType.Linear));
           _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_label2.gameObject)).Setup(delay + 0.2f, 0.3f, Interpolators.EasingType.Linear));
        }

        if (_label3.gameObject.activeSelf)
        {
            _anims.Add(_label3.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.1f, 0.3f, Interpolators.EasingType.Linear));
            _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_label3.gameObject)).Setup(delay + 0.2f, 0.3f, Interpolators.EasingType.Linear));
        }

        if (_label4.gameObject.activeSelf)
        {
           _anims.Add(_label4.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.1f, 0.3f, Interpolators.EasingType.Linear));
           _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_label4.gameObject)).Setup(delay + 0.2f, 0.3f, Interpolators.EasingType.Linear));
        }

        if (_saleLine.gameObject.activeSelf)
        {
            // The sale line, when shown, scales in last, at delay+0.3.
            _anims.Add(_saleLine.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(minScale, 1f), Vector2.one, delay + 0.3f, 0.2f, Interpolators.EasingType.Linear));
        }

		_anims.Add(_line.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(1f, minScale), Vector2.one, delay, 0.2f, Interpolators.EasingType.Linear));

        _anims.Play();
    }
}
