/*
 * Landing-screen UISimpleButton with glow sprites that fade to full alpha while pressed, and a
 * background swapped between up and down art. Disabling dims the button. Awake sets the glow alpha
 * to 0. OnEnable clears isDisabled before the base runs, so a re-enabled button starts out active.
 */
using UnityEngine;

public class UILandingGlowButton : UISimpleButton
{
    public UISprite glowSprite;

    public UISprite glowSpriteBottom;

    public UISprite icon;

    protected override void Awake()
    {
        base.Awake();
        if (glowSprite == null)
        {
            glowSprite = Util.FindComponent<UISprite>(base.transform, "Glow", true);
        }
        if (glowSprite != null)
        {
            glowSprite.color = Util.SetA(glowSprite.color, 0f);
        }
        if (glowSpriteBottom != null)
        {
            glowSpriteBottom.color = Util.SetA(glowSpriteBottom.color, 0f);
        }
    }

    protected override void OnEnable()
    {
        base.isDisabled = false;
        base.OnEnable();
    }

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

    /// <summary>
    /// When disabled, the glow objects are deactivated and the icon and label fade to 0.33 alpha.
    /// When enabled, they return to full before the base handles its own state.
    /// </summary>
    protected override void OnDisabled(bool disabled)
    {
        if (glowSprite != null)
        {
            glowSprite.gameObject.SetActive(!disabled);
        }
        if (glowSpriteBottom != null)
        {
            glowSpriteBottom.gameObject.SetActive(!disabled);
        }
        if (icon != null)
        {
            icon.alpha = (disabled ? 0.33f : 1f);
        }
        if (textLabel != null)
        {
            textLabel.alpha = (disabled ? 0.33f : 1f);
        }
        base.OnDisabled(disabled);
    }

    protected override void OnPress(bool isPressed)
    {
        // The up art is the default, and the down art is used only on press. The background is set
        // after the base has handled the press.
        string spriteName = "NavButton_up_state";
        base.OnPress(isPressed);
        if (isPressed)
        {
            spriteName = "NavButton_down_state";
        }
        if (background != null)
        {
            background.spriteName = spriteName;
        }
        if (glowSprite != null)
        {
            // The glow follows the isPressed member after base.OnPress and fades to 1, not to an
            // authored alpha.
            TweenAlpha.Begin(glowSprite.gameObject, 0.05f, this.isPressed ? 1f : 0f);
        }
        if (glowSpriteBottom != null)
        {
            TweenAlpha.Begin(glowSpriteBottom.gameObject, 0.05f, this.isPressed ? 1f : 0f);
        }
    }
}
