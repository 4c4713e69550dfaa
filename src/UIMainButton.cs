/*
 * Builds a resizable, colored button from a layout of four sprites (outer line, inner fill, top
 * and bottom glow) and up to three labels, and grows the button to fit its text. Awake finds the
 * labels and optional icons, attaches the layout prefab if none is present, then applies the
 * default alignment, size and style in that order. SetText and SetUpgradeIcon feed FitSizeToText
 * or SetSize, which sizes the sprites and then rebuilds the box collider from the outer line.
 * SetStyle recolors the sprites and dims the labels, and OnDisabled remembers the style in effect
 * before disabling so it can restore it. Resizing, restyling, setting text and starting a new
 * appear animation all stop the animation held in _anims first.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIMainButton : UIBaseButton
{
	/// <summary>
	/// Chooses the side of the inner fill that label1 is anchored to; SetAlignment has no case for
	/// None, so None leaves the label's pivot and anchor as authored.
	/// </summary>
	public enum Alignment
	{
		None,
		Left,        
		Right,       
		Top,         
		Bottom       
	}
	
	public Alignment defaultAlignment = Alignment.Left;
	
	public enum Style
	{
		Normal,
		Positive,
		Negative,
		Disabled,
		Misc,
		Swap,
		Gold,
		ThirdCurrency,
		/// <summary>
		/// green and brown share the values of Positive and Normal, so SetStyle handles them in the
		/// same cases.
		/// </summary>
		green = Positive,
		brown = Normal,
	}
	
	/// <summary>
	/// Base size, used unless a positive special-case size is set on the instance.
	/// </summary>
	private const float _defaultWidth  = 324f;
	private const float _defaultHeight =  92f;
	
	private float _width  = _defaultWidth;
	private float _height = _defaultHeight;
	
	public const float defaultGlowAlpha = 0.315f;
	
	/// <summary>
	/// A value above zero replaces the base width or height in defaultWidth/defaultHeight; zero or
	/// below falls back to 324 by 92.
	/// </summary>
	public float defaultWidthSpecialCase ;
	public float defaultHeightSpecialCase ;
	
	public float defaultWidth  { get { return (defaultWidthSpecialCase  > 0)? defaultWidthSpecialCase  : _defaultWidth ; } }
	public float defaultHeight { get { return (defaultHeightSpecialCase > 0)? defaultHeightSpecialCase : _defaultHeight; } }	
	
	public float width 
	{ 
		get { return _width; }
		set { _width = value; } 
	}
	
	public float height 
	{ 
		get { return _height; }
		set { _height = value; } 
	}
	
	/// <summary>
	/// When set, SetAlignment, SetSize and the auto-fit at the end of two-text SetText return
	/// early, so the authored layout is kept; SetSize still stops the animations before returning.
	/// </summary>
	public bool ignoreSetWidth;

	protected override void Awake()
	{
		base.Awake();
		
		this.GetComponent(ref _label1, "Label1");
		this.GetComponent(ref _label2, "Label2");
		
		// Label3 is optional and is null-checked everywhere below, while label1 and label2 are
		// used without checks.
		Util.TryGetComponent(this, ref _label3, "Label3");		
		
		// Both icons start hidden; SetUpgradeIcon shows the upgrade icon and three-text SetText
		// shows the strike-off.
		GameObject upgradeIcon = HdGameObjectUtils.FindChildRecursively(gameObject, "UpgradeIcon");
		
		if (upgradeIcon != null)
		{
			mUpgradeIcon = upgradeIcon.GetComponent<UISprite>();

			mUpgradeIcon.gameObject.SetActive(false);
		}
		
		GameObject strikeOff = HdGameObjectUtils.FindChildRecursively(gameObject, "StrikeOff");
		
		if (strikeOff != null)
		{
			mStrikeOff = strikeOff.GetComponent<UISprite>();

			mStrikeOff.gameObject.SetActive(false);
		}
		
		// Reuses a layout already under the button, otherwise instantiates the prefab as a child
		// so the four sprites can be found inside it.
		Util.TryGetComponent(this, ref mNewLayout, "MainButtonLayout");
		
		if (mNewLayout == null)
		{
			mNewLayout = AttachPrefab<Transform>("MainButtonLayout", transform);
		}		
		
		Util.GetComponent(mNewLayout, ref mOuterline , "bg_outerline");
		Util.GetComponent(mNewLayout, ref mInnerFill , "bg_inner");
		Util.GetComponent(mNewLayout, ref mGlowTop   , "glow_top");
		Util.GetComponent(mNewLayout, ref mGlowBottom, "glow_bottom");
		
		// Order matters: SetAlignment sets label1's pivot and anchor against the inner fill,
		// SetSize then sizes sprites and collider, and SetStyle colors them, all needing the
		// sprites found above.
		width  = defaultWidth;
		height = defaultHeight;

		SetAlignment(defaultAlignment);
		SetSize(width, height);

		SetStyle(defaultStyle);
		
		if (mInnerFill != null)
		{
			// 0.78 is the resting fill alpha; OnPress raises it to 0.98 and puts back 0.78 on
			// release.
			mInnerFill.alpha = 0.78f;
		}
		
		if(!_label1.shrinkToFit)
		{
			_label1.shrinkToFit = true;
		}
	}
	
	
	/// <summary>
	/// Shader overrides applied while pressed, kept so release can revert each one and then empty
	/// the list.
	/// </summary>
	private List<NUIChangeShader> _changedShaders = new List<NUIChangeShader>();

	public Style defaultStyle = Style.Normal;	

	protected UILabel _label1;
	protected UILabel _label2;
	protected UILabel _label3;

	public UILabel label1 { get { return _label1; } }
	public UILabel label2 { get { return _label2; } }
	public UILabel label3 { get { return _label3; } }
	
	protected Transform mNewLayout;
	
	protected UISprite mOuterline;
	protected UISprite mInnerFill;
	protected UISprite mGlowTop;
	protected UISprite mGlowBottom;

	protected UISprite mUpgradeIcon;
	public UISprite UpgardeIocn { get { return mUpgradeIcon; } }
	
	protected UIAnchor mAnchor;
	
	public void SetWidth(float w)
	{
		SetSize(w, height);
	}
	
	public void SetHeight(float h)
	{
		SetSize(width, h);
	}
	
	protected UISprite mStrikeOff;

	private Style _currentStyle;
	/// <summary>
	/// Style in effect before the button was disabled, restored by OnDisabled when it is enabled
	/// again.
	/// </summary>
	private Style _lastStyle;
	
	/// <summary>
	/// Holds the components added by PlayAppearAnimation so they can be stopped and cleared
	/// together.
	/// </summary>
	private UIAnimationList _anims = new UIAnimationList(16);
	
	/// <summary>
	/// Positive outlines with its own color but glows with the Normal color; each other style uses
	/// one color for both. All labels drop to 0.3 alpha only for Disabled.
	/// </summary>
	public void SetStyle(Style style)
	{
		_currentStyle = style;
		
		_anims.StopAndClear();
		
		UIColors colors = Main.Instance.Nui.colors;
		
		switch (style)
		{
		case Style.Normal:
			SetColors(colors.mainButtonNormal, colors.mainButtonNormal);
			break;
		case Style.Positive:
			SetColors(colors.mainButtonPositive, colors.mainButtonNormal);
			break;
		case Style.Negative:
			SetColors(colors.mainButtonNegative, colors.mainButtonNegative);
			break;
		case Style.Disabled:
			SetColors(colors.mainButtonDisabled, colors.mainButtonDisabled);
			break;
		case Style.Misc:
			SetColors(colors.mainButtonMisc, colors.mainButtonMisc);
			break;
		case Style.Swap:
			SetColors(colors.mainButtonSwap, colors.mainButtonSwap);
			break;
		case Style.Gold:
			SetColors(colors.mainButtonGold, colors.mainButtonGold);
			break;
		case Style.ThirdCurrency:
			SetColors(colors.mainButton3C, colors.mainButton3C);
			break;
		}
		
		_label1.alpha = (style != Style.Disabled)? 1 : 0.3f;
		_label2.alpha = (style != Style.Disabled)? 1 : 0.3f;

		if (_label3 != null)
		{
			_label3.alpha = (style != Style.Disabled)? 1 : 0.3f;
		}
	}

	/// <summary>
	/// Also resets both glows to the resting alpha of 0.315, which undoes the 0.635 glow set while
	/// pressed.
	/// </summary>
	private void SetColors(Color back,  Color glow)
	{
		mOuterline.color = back;
		mGlowTop.color = mGlowBottom.color = glow;

		mGlowTop.alpha = mGlowBottom.alpha = defaultGlowAlpha;

	}
	
	/// <summary>
	/// Showing the icon widens the button to label1's text width plus 140, never below the default
	/// width: a 250-wide text gives 390, a 100-wide text gives 324. Hiding it does not shrink the
	/// button back.
	/// </summary>
	public void SetUpgradeIcon(bool state)
	{
		mUpgradeIcon.gameObject.SetActive(state);

		if (state)
		{
			float iconWidth = 140f;

			float textWith = UIUtil.GetTextSize(_label1).x;

			SetSize(Mathf.Max(textWith + iconWidth, defaultWidth), defaultHeight);
		}
	}
	
	/// <summary>
	/// Offsets are relative to the inner fill: Left uses half the margin (0.05) inward, Right, Top
	/// and Bottom use the full 0.1 inward.
	/// </summary>
	protected virtual void SetAlignment(Alignment alignment)
	{
		if (ignoreSetWidth)
			return;
		
		float margin = 0.1f;
		
		switch (alignment)
		{
			case Alignment.Left:   AddAnchor(UIAnchor.Side.Left,   UIWidget.Pivot.Left,   new Vector2( margin / 2, 0)); break;
			case Alignment.Right:  AddAnchor(UIAnchor.Side.Right,  UIWidget.Pivot.Right,  new Vector2(-margin    , 0)); break;
			case Alignment.Top:    AddAnchor(UIAnchor.Side.Top,    UIWidget.Pivot.Top,    new Vector2(0, -margin    )); break;
			case Alignment.Bottom: AddAnchor(UIAnchor.Side.Bottom, UIWidget.Pivot.Bottom, new Vector2(0,  margin    )); break;
		}
	}
	
	/// <summary>
	/// Makes sure label1 has a UIAnchor, adding one if the lookup found none, then reads it back
	/// and points it at the inner fill with the given side and relative offset.
	/// </summary>
	private void AddAnchor(UIAnchor.Side side, UIWidget.Pivot pivot, Vector2 offset)
	{	
		_label1.pivot = pivot;

		Util.TryGetComponent(_label1, ref mAnchor, "UIAnchor");
		
		if (mAnchor == null)
		{
			_label1.gameObject.AddComponent<UIAnchor>();
		}
		
		mAnchor = _label1.GetComponent<UIAnchor>();
		mAnchor.side = side;
		mAnchor.widgetContainer = mInnerFill;
		mAnchor.relativeOffset = offset;
	}
	
	/// <summary>
	/// The inner fill is kept 20 smaller than the outer line in both directions and the glows only
	/// follow the width: 324 by 92 gives a 304 by 72 fill. The collider is rebuilt last because it
	/// reads the outline's new size.
	/// </summary>
	public virtual void SetSize(float width, float height)
	{
		_anims.StopAndClear();

		if (ignoreSetWidth)
			return;
		
		this.width  = width;
		this.height = height;
		
		UIUtil.SetSize(mOuterline, width     , height     );
		UIUtil.SetSize(mInnerFill, width - 20, height - 20);
		UIUtil.SetWidth(mGlowTop   , width      );
		UIUtil.SetWidth(mGlowBottom, width      );
		
		UpdateColliderSizeAndCenter();
	}
	
	/// <summary>
	/// Two-text SetText first hides the strike-off and label3, so this variant shows them again and
	/// refits so label3's width is counted.
	/// </summary>
	public void SetText(string text1, string text2, string text3)
	{
		SetText(text1, text2);

		if (mStrikeOff != null)
		{
			mStrikeOff.gameObject.SetActive(true);
		}

		if (_label3 != null)
		{
			_label3.gameObject.SetActive(true);;
			_label3.text = text3;
			FitSizeToText();
		}
	}
	
	public void SetText(string text)
	{
		SetText(text, null);
	}
		
	/// <summary>
	/// Leaves the button in two-text form by hiding the strike-off and label3; only three-text
	/// SetText brings them back.
	/// </summary>
	public virtual void SetText(string text1, string text2)
	{
		if (mStrikeOff != null)
		{
			mStrikeOff.gameObject.SetActive(false);
		}

		if (_label3 != null)
		{
			_label3.gameObject.SetActive(false);
		}

		_anims.StopAndClear();

		_label1.text = text1;
		_label2.text = text2;

		if (ignoreSetWidth)
			return;
		
		FitSizeToText();
	}
	
	/// <summary>
	/// Width is the larger of label1's text width plus 40 padding and the default width plus
	/// label3's width, with height reset to default: label1 at 300 and label3 at 80 give max(340,
	/// 404) = 404. Label3 counts only when present, active, non-empty and ignoreSetWidth is off.
	/// </summary>
	public void FitSizeToText()
	{
		float w, price;

		w = UIUtil.GetTextSize(_label1).x + 10 + 30;
		price = 0;

		if (_label3 != null && UIUtil.IsActive(_label3) && !string.IsNullOrEmpty(_label3.text) && !ignoreSetWidth)
		{
			price = UIUtil.GetTextSize(_label3).x;
		}

		SetSize(Mathf.Max(w, defaultWidth + price), defaultHeight);
	}
	
	/// <summary>
	/// Takes the smaller of each label height across both buttons and applies it to both, so a pair
	/// shows the same text size: heights (40, 30) and (36, 32) give (36, 30) for both.
	/// </summary>
	public void SinchronizeTextSizes(UIMainButton button)
	{
		Vector2 buttonHeights = button.GetTextsHeights();
		Vector2 heights = this.GetTextsHeights();
		
		Vector2 minHeights = new Vector2((buttonHeights.x > heights.x)? heights.x : buttonHeights.x, (buttonHeights.y > heights.y)? heights.y : buttonHeights.y);
		
		button.SetTextsSizesByHeights(minHeights);
		this.SetTextsSizesByHeights(minHeights);
	}
	
	public Vector2 GetTextsHeights()
	{
		return new Vector2(UIUtil.GetHeight(_label1), UIUtil.GetHeight(_label2));
	}
	
	public void SetTextsSizesByHeights(Vector2 sizes)
	{
		UIUtil.SetSize(_label1, sizes.x, sizes.x);
		UIUtil.SetSize(_label2, sizes.y, sizes.y);

		// Label3 takes label2's height, so it always matches the second label.
		if (_label3 != null)
		{
			UIUtil.SetSize(_label3, sizes.y, sizes.y);
		}
	}
	
	[Compact]
	public Vector2 additionalColliderSize;
	
	// weird way to do it but the simplest one
	protected void UpdateColliderSizeAndCenter()
	{
		// The outline's local scale is used as its size, with z zeroed so the collider is flat.
		// The centre is moved from the outline's position by half its size away from the pivot:
		// with a Left pivot at x -162 and width 324, center.x is 0. Pivots not listed, such as Top
		// or Bottom, keep the collider's previous centre.
		var scale = mOuterline.transform.localScale;		 scale.z = 0;
		var pos   = mOuterline.transform.localPosition;		 pos.z   = 0;
		var center = boxCollider.center;
		
		if (mOuterline.pivot == UIWidget.Pivot.Center)
		{
			center.x = pos.x;
			center.y = pos.y ;	
		}

		else if (mOuterline.pivot == UIWidget.Pivot.Left)
		{
			center.x = scale.x / 2 + pos.x;
			center.y = pos.y ;	
		}				
		
		else if (mOuterline.pivot == UIWidget.Pivot.Right)
		{
			center.x = pos.x - scale.x / 2;
			center.y = pos.y ;	
		}

		else if (mOuterline.pivot == UIWidget.Pivot.TopLeft)
		{
			center.x = scale.x / 2 + pos.x;
			center.y = pos.y - scale.y / 2;
		}

		else if (mOuterline.pivot == UIWidget.Pivot.TopRight)
		{
			center.x = pos.x - scale.x / 2;
			center.y = pos.y - scale.y / 2;
		}
		
		else if (mOuterline.pivot == UIWidget.Pivot.BottomLeft)
		{
			center.x = scale.x / 2 + pos.x;
			center.y = scale.y / 2 + pos.y ;
		}		

		else if (mOuterline.pivot == UIWidget.Pivot.BottomRight)
		{
			center.x = pos.x - scale.x / 2;
			center.y = scale.y / 2 + pos.y ;
		}
 
		boxCollider.size = scale;
		boxCollider.center = center;
	}
	
	protected override void OnPress(bool isPressed)
	{
		base.OnPress(isPressed);
		
		// While pressed the glows brighten to 0.635, the fill to 0.98 and the outline fades to
		// 0.3, and the fill is switched to the self-lum shader at multiplier 1.5; release restores
		// 0.78, 1.0 and 0.315 and reverts each recorded shader change.
		if (this.isPressed)	
		{						
			mGlowTop.alpha = mGlowBottom.alpha = 0.635f;
			
			mInnerFill.alpha = 0.98f;
			mOuterline.alpha = 0.3f;
		
			var changeShader = NUIChangeShader.Apply(mInnerFill, Main.Instance.Nui.effectsManager.selfLumShader);
			
			if(changeShader != null )
			{
				changeShader.material.SetFloat("_Multiplier", 1.5f);
				_changedShaders.Add(changeShader);
			}
		}

		else
		{
			mInnerFill.alpha = 0.78f;
			mOuterline.alpha = 1.0f;
			mGlowTop.alpha = mGlowBottom.alpha = defaultGlowAlpha;
			
			foreach (var changedShader in _changedShaders)
			{
				changedShader.Revert();
			}
			
			_changedShaders.Clear();
		}
	}
	
	/// <summary>
	/// Disabling stores the current style and applies Disabled; enabling applies the stored style
	/// again.
	/// </summary>
	protected override void OnDisabled(bool disabled)
	{
		if (disabled)
		{
			_lastStyle = _currentStyle;
		}
		
		SetStyle(disabled? Style.Disabled : _lastStyle);
	}
	
	public bool IsPlaying()
	{
		return _anims.IsPlaying();
	}

	/// <summary>
	/// Does nothing when the object is inactive or advanced UI animations are off. Layout and
	/// outline grow from near-zero width, fill and glows also from reduced heights (0.7 and 0.3),
	/// all over 0.2 s after the delay; the upgrade icon starts 0.2 s later. Labels type in from
	/// delay+0.1 and distort from delay+0.2, each over 0.3 s. Scale and typing components are added
	/// anew on each call, after the previous list is stopped.
	/// </summary>
	public void PlayAppearAnimation(float delay)
	{
		if (!gameObject.activeSelf)
			return;
		
		if (!Main.Instance.QualitySetter.AdvancedUIAnimations)
			return;
		
		_anims.StopAndClear();
		
		_anims.Add(mNewLayout.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1.0f), Vector2.one, delay, 0.2f, Interpolators.EasingType.Linear));
		_anims.Add(mOuterline.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1.0f), Vector2.one, delay, 0.2f, Interpolators.EasingType.Linear));
		_anims.Add(mInnerFill.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 0.7f), Vector2.one, delay, 0.2f, Interpolators.EasingType.Linear));
	
		_anims.Add(mGlowTop.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 0.3f), Vector2.one, delay, 0.2f, Interpolators.EasingType.Linear));
		_anims.Add(mGlowBottom.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 0.3f), Vector2.one, delay, 0.2f, Interpolators.EasingType.Linear));
		
		if (mUpgradeIcon != null)
		{
			_anims.Add(mUpgradeIcon.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1.0f), Vector2.one, delay + 0.2f, 0.2f, Interpolators.EasingType.Linear));
		}
		
		_anims.Add(_label1.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.1f, 0.3f, Interpolators.EasingType.Linear));
		_anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_label1.gameObject)).Setup(delay + 0.2f, 0.3f, Interpolators.EasingType.Linear));
		
		if (_label2.gameObject.activeSelf)
		{
			_anims.Add(_label2.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.1f, 0.3f, Interpolators.EasingType.Linear));
			_anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_label2.gameObject)).Setup(delay + 0.2f, 0.3f, Interpolators.EasingType.Linear));
		}
		
		if (_label3 != null && _label3.gameObject.activeSelf)
		{
			_anims.Add(_label3.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.1f, 0.3f, Interpolators.EasingType.Linear));
          	_anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_label3.gameObject)).Setup(delay + 0.2f, 0.3f, Interpolators.EasingType.Linear));
        }
		
		_anims.Play();
	}
}
