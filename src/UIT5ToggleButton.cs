/*
 * A toggle-style button with the same glow, dim and press-scale setup as the plain button, except
 * that pressing changes only the scale. Glow and dim visibility change only through EnableGlow,
 * which can tween to the alphas recorded in Awake or to full alpha.
 */
using Zenmetor.SoundManager;
using System.Collections.Generic;
using UnityEngine;

public class UIT5ToggleButton : UISimpleButton
{
	public UISprite[] glowSprites;

	private List<float> _alphaValuesForGlowSprites;

	public UISprite[] dimSprites;

	private List<float> _alphaValuesForDimSprites;

	/// <summary>
	/// When set, EnableGlow tweens to each sprite's alpha recorded in Awake instead of 1.
	/// </summary>
	public bool useOriginalAlphaValues;

	public float pressScale = 0.9f;

	public GameObject scaleSprite;

	public GameObject scaleSpriteAlt;

	protected override void Awake()
	{
		base.Awake();
		_alphaValuesForGlowSprites = new List<float>();
		_alphaValuesForDimSprites = new List<float>();
		if (glowSprites.Length > 0)
		{
			int num = 0;
			UISprite[] array = glowSprites;
			foreach (UISprite uISprite in array)
			{
				_alphaValuesForGlowSprites.Add(uISprite.color.a);
				// Glows are hidden at start; their recorded alpha is only used by EnableGlow when
				// useOriginalAlphaValues is on.
				uISprite.color = Util.SetA(uISprite.color, 0f);
				num++;
			}
		}
		if (dimSprites.Length > 0)
		{
			int num2 = 0;
			UISprite[] array2 = dimSprites;
			foreach (UISprite uISprite2 in array2)
			{
				_alphaValuesForDimSprites.Add(uISprite2.color.a);
				num2++;
			}
		}
	}

	public void EnableGlow(bool enable)
	{
		for (int i = 0; i < glowSprites.Length; i++)
		{
			// Indexes the list filled in Awake, so glowSprites must keep its length; a glow
			// recorded at 0.5 tweens to 0.5 here, or to 1 without the flag.
			float num = (!useOriginalAlphaValues) ? 1f : _alphaValuesForGlowSprites[i];
			TweenAlpha.Begin(glowSprites[i].gameObject, 0.05f, (!enable) ? 0f : num);
		}
		for (int j = 0; j < dimSprites.Length; j++)
		{
			float num2 = (!useOriginalAlphaValues) ? 1f : _alphaValuesForDimSprites[j];
			// Dims go the other way: shown at their chosen alpha when glow is off, hidden when on.
			TweenAlpha.Begin(dimSprites[j].gameObject, 0.05f, (!enable) ? num2 : 0f);
		}
	}

	protected override void OnPress(bool isPressed)
	{
		base.OnPress(isPressed);
		if (!isDisabled)
		{
			if (scaleSprite != null)
			{
				// Pressing shrinks to pressScale of the original scale over 0.2 seconds and
				// release restores it; the finish callback keeps the object active only after a
				// Forward tween.
				TweenScale tweenScale = TweenScale.Begin(scaleSprite, 0.2f, (!isPressed) ? _originalScale : (_originalScale * pressScale));
				tweenScale.method = UITweener.Method.EaseInOut;
				tweenScale.onFinished = delegate(UITweener tween)
				{
					tween.gameObject.SetActive(tween.direction == AnimationOrTween.Direction.Forward);
				};
			}
			if (scaleSpriteAlt != null)
			{
				TweenScale tweenScale2 = TweenScale.Begin(scaleSpriteAlt, 0.2f, (!isPressed) ? _originalScale : (_originalScale * pressScale));
				tweenScale2.method = UITweener.Method.EaseInOut;
				tweenScale2.onFinished = delegate(UITweener tween)
				{
					tween.gameObject.SetActive(tween.direction == AnimationOrTween.Direction.Forward);
				};
			}
		}
	}
}
