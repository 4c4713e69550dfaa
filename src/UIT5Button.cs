/*
 * A button that adds glow, dim and press-scale effects to UISimpleButton. Awake records each glow
 * and dim sprite's design alpha and hides the glow sprites. On press, when not disabled, glows
 * fade in to their recorded alpha and dims fade out, with the reverse on release, and up to two
 * objects scale to pressScale of the original. EnableGlow forces glows to full or none and dims
 * the opposite way.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIT5Button : UISimpleButton
{
	public UISprite[] glowSprites;

	/// <summary>
	/// Parallel to glowSprites by index, filled once in Awake, so the array must not change length
	/// later.
	/// </summary>
	private List<float> _alphaValuesForGlowSprites;

	public UISprite[] dimSprites;

	/// <summary>
	/// Dim alphas are recorded but the sprites stay visible; OnPress fades them back to these
	/// values on release.
	/// </summary>
	private List<float> _alphaValuesForDimSprites;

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
				// Glow sprites start hidden; their recorded alpha is what a press restores.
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
		UISprite[] array = glowSprites;
		foreach (UISprite uISprite in array)
		{
			// Uses 1 and 0 rather than the recorded alphas, so a glow designed below full alpha
			// becomes fully opaque here.
			TweenAlpha.Begin(uISprite.gameObject, 0.05f, (!enable) ? 0f : 1f);
		}
		UISprite[] array2 = dimSprites;
		foreach (UISprite uISprite2 in array2)
		{
			TweenAlpha.Begin(uISprite2.gameObject, 0.05f, (!enable) ? 1f : 0f);
		}
	}

	protected override void OnPress(bool isPressed)
	{
		base.OnPress(isPressed);
		if (textLabel != null)
		{
			// Only an existing TweenAlpha on the label gets the callback; when it finishes, the
			// label alpha is reset to the stored text alpha, scaled to a third when disabled.
			TweenAlpha tweenAlpha = textLabel.GetComponent<TweenAlpha>();
			if (tweenAlpha != null)
			{
				tweenAlpha.onFinished = delegate
				{
					textLabel.alpha = _textAlpha * ((!isDisabled) ? 1f : 0.33f);
				};
			}
		}
		if (!isDisabled)
		{
			int num = 0;
			UISprite[] array = glowSprites;
			foreach (UISprite uISprite in array)
			{
				// Pressed glows return to their design alpha; for instance a glow recorded at 0.6
				// tweens to 0.6, then to 0 on release.
				TweenAlpha.Begin(uISprite.gameObject, 0.05f, (!this.isPressed) ? 0f : _alphaValuesForGlowSprites[num]);
				num++;
			}
			num = 0;
			UISprite[] array2 = dimSprites;
			foreach (UISprite uISprite2 in array2)
			{
				TweenAlpha.Begin(uISprite2.gameObject, 0.05f, (!this.isPressed) ? _alphaValuesForDimSprites[num] : 0f);
				num++;
			}
			if (scaleSprite != null)
			{
				// Pressing scales to pressScale of the original scale (0.9 gives 90%) over 0.2
				// seconds, and release tweens back.
				TweenScale tweenScale = TweenScale.Begin(scaleSprite, 0.2f, (!isPressed) ? _originalScale : (_originalScale * pressScale));
				tweenScale.method = UITweener.Method.EaseInOut;
				tweenScale.onFinished = delegate(UITweener tween)
				{
					// When the tween ends the object stays active only if it ran in the Forward
					// direction.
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

	protected override void OnDisabled(bool disabled)
	{
		base.OnDisabled(disabled);
	}
}
