/*
 * Button with an optional label and background, found by name when not assigned. SetSize sizes the
 * background and collider and sets the label's line width. Disabling scales both alphas by 0.33
 * and turns off the collider; pressing switches the background shader and starts a label alpha and
 * outline tween.
 */
using UnityEngine;

#region SIMPLE BUTTON

public class UISimpleButton : UIBaseButton
{
	public UILabel 	  textLabel;
	public UISprite   background;
	
	protected float _textAlpha;
	protected float _backgroundAlpha;

	public void SetText(string text)
	{
		if (textLabel != null)
		{
			textLabel.text = text;
		}
	}
	
	public float width  { get { return (background != null)? UIUtil.GetWidth (background) : 0; } }
	public float height { get { return (background != null)? UIUtil.GetHeight(background) : 0; } }
	
	public void SetWidth(float w)
	{
		SetSize(w, height);
	}
	
	public void SetHeight(float h)
	{
		SetSize(width, h);
	}
	
	/// <summary>
	/// The label's line width is the rounded width, so 200.6 gives 201.
	/// </summary>
	public virtual void SetSize(float width, float height)
	{
		if (background != null)
		{
			UIUtil.SetSize(background, width, height);
		}
		
		if (boxCollider != null)
		{
			boxCollider.size = new Vector3(width, height, 0);
		}
		
		if (textLabel != null)
		{
			textLabel.lineWidth = Mathf.RoundToInt(width);
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		if (background == null)
		{
			background = Util.FindComponent<UISprite>(cachedTransform, "Background", true);
		}
		
		if (textLabel == null)
		{
			textLabel = Util.FindComponent<UILabel>(cachedTransform, "Label", true);
		}
	}
	
	/// <summary>
	/// Alphas are captured only when disabling, and enabling multiplies those captured values by 1:
	/// a background at 0.9 shows about 0.3 while disabled and 0.9 again after.
	/// </summary>
	protected override void OnDisabled(bool disabled)
	{
		if (disabled)
		{
			if (background != null)
			{
				_backgroundAlpha = background.alpha;
			}
			
			if (textLabel != null)
			{
				_textAlpha = textLabel.alpha;
			}
		}
		
		if (background != null)
		{
			background.alpha = _backgroundAlpha * (!disabled? 1 : 0.33f);
		}
		
		if (textLabel != null)
		{
			textLabel.alpha = _textAlpha * (!disabled? 1 : 0.33f);
		}
		
		boxCollider.enabled = !disabled;
		
		base.OnDisabled(disabled);
	}

	private NUIChangeShader _shaderChangeBack;

	protected override void OnPress(bool isPressed)
	{
		base.OnPress(isPressed);
		
		// The background shader is switched only while pressed and reverted on release.
		if (this.isPressed)
		{			
			if (background != null)
			{
				_shaderChangeBack = NUIChangeShader.Apply(background, Main.Instance.Nui.effectsManager.selfLumShader);
				
				if (_shaderChangeBack != null)
				{
					_shaderChangeBack.material.SetFloat("_Multiplier", 1.5f);
				}
			}			
		}
		else
		{
			if (_shaderChangeBack != null)
			{
				_shaderChangeBack.Revert();
			}
		}
		
		// The label effect starts only on press and only if no outline tween is already running on
		// it, so rapid presses do not restart it. Both curves rise to 1 at the midpoint and fall
		// back to 0, and the outline starts from the label color at 0.2 alpha and plays once.
		if (textLabel != null && this.isPressed && !TweenLabelOutline.IsRunning(textLabel.gameObject))
		{
			var tweenAlpha = TweenAlpha.Begin(textLabel.gameObject, 0.25f, 0.15f);
			
			tweenAlpha.from = textLabel.color.a;
			
			tweenAlpha.animationCurve = new AnimationCurve(
				new Keyframe(0, 0),
				new Keyframe(0.5f, 1, 1, 1),
				new Keyframe(1, 0));			
			
			var startColor = Util.SetA(textLabel.color, 0.2f);
			
			var tweenOutline = TweenLabelOutline.Begin(textLabel.gameObject, 0.35f, new Vector2(50, 0), startColor);
			
			tweenOutline.animationCurve = new AnimationCurve(
				new Keyframe(0, 0),
				new Keyframe(0.5f, 1),  // tangents unnecessary
				new Keyframe(1, 0));
			
			tweenOutline.style = UITweener.Style.Once;
			tweenOutline.method = UITweener.Method.EaseOut;
		}
	}
}

#endregion
