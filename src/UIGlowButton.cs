/*
 * Adds one or two glow sprites to a UISimpleButton that start invisible and fade in while the
 * button is pressed. Awake saves the authored glow alpha and sets it to 0. OnPress tweens to that
 * alpha or back to 0 over 0.05 seconds, while EnableGlow tweens to 1 or 0 on request.
 */
using UnityEngine;

public class UIGlowButton : UISimpleButton
{
    public UISprite glowSprite;

    public UISprite glowSpriteBottom;

    private float _alpha;

    protected override void Awake()
    {
        base.Awake();
        if (glowSprite == null)
        {
            glowSprite = Util.FindComponent<UISprite>(base.transform, "Glow", true);
        }
        if (glowSprite != null)
        {
            _alpha = glowSprite.color.a;
            glowSprite.color = Util.SetA(glowSprite.color, 0f);
        }
        if (glowSpriteBottom != null)
        {
            // When the bottom sprite exists, its alpha overwrites the one read from glowSprite, so
            // on press both glows fade to the bottom sprite's authored alpha.
            _alpha = glowSpriteBottom.color.a;
            glowSpriteBottom.color = Util.SetA(glowSpriteBottom.color, 0f);
        }
    }

    /// <summary>
    /// The glow sprites are sized to match the button before the base class resizes the button
    /// itself.
    /// </summary>
    public override void SetSize(float width, float height)
    {
        if (glowSprite != null)
        {
            UIUtil.SetSize(glowSprite, width, height);
        }
        if (glowSpriteBottom != null)
        {
            UIUtil.SetSize(glowSpriteBottom, width, height);
        }
        base.SetSize(width, height);
    }

    public void EnableGlow(bool enable)
    {
        if (glowSprite != null)
        {
            TweenAlpha.Begin(glowSprite.gameObject, 0.05f, enable ? 1f : 0f);
        }
        if (glowSpriteBottom != null)
        {
            TweenAlpha.Begin(glowSpriteBottom.gameObject, 0.05f, enable ? 1f : 0f);
        }
    }

    protected override void OnPress(bool isPressed)
    {
        base.OnPress(isPressed);
        // The fade target is read from the isPressed member after base.OnPress has run, not from
        // the parameter.
        if (glowSprite != null)
        {
            TweenAlpha.Begin(glowSprite.gameObject, 0.05f, this.isPressed ? _alpha : 0f);
        }
        if (glowSpriteBottom != null)
        {
            TweenAlpha.Begin(glowSpriteBottom.gameObject, 0.05f, this.isPressed ? _alpha : 0f);
        }
    }
}
