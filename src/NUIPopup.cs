/*
 * Base for popup windows. Each activation dims the screen behind the popup and plays fade and
 * scale animations on the popup itself. Popups sit at Popup depth priority and are never cached,
 * so closing destroys them rather than returning them to the element cache. PauseEffect and
 * ResumeEffect hold and continue both animations, and deactivation stops the dimming tween.
 */
using UnityEngine;

public abstract class NUIPopup : NUIWindow
{
    protected GameObject m_WhiteSprite;
    protected Color bgTintColor = new Color(0f, 0f, 0f, 0.84f);

    private UIAnimationAlphaPanel _animAlpha;
    private UIAnimationScaleAbsolute _animScale;

    public override bool IsCached()
    {
        return false;
    }

    public virtual float GetFadeAlpha()
    {
        return bgTintColor.a;
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // NUIWindow methods
    //////////////////////////////////////////////////////////////////////////////////////////

    public override DepthOrderPriority GetDepthOrderPriority()
    {
        return DepthOrderPriority.Popup;
    }

    protected void AddScalingEffects()
    {
        // dim the background
        float targetAlpha = GetFadeAlpha();
        // Subclasses that return an alpha of 0.01 or less get no dimming texture at all.
        if (targetAlpha > 0.01f)
        {
            // The dimmer is three times the screen size plus 100 pixels in each dimension, e.g.
            // 1024x768 gives 3172x2404.
            int bgScale = 3;
            if (m_WhiteSprite != null)
            {
                // Any dimmer from an earlier activation is destroyed so that repeated activations
                // do not stack textures.
                Destroy(m_WhiteSprite);
            }
            UITexture t = AttachPrefab<UITexture>("WhiteSprite", transform);
            m_WhiteSprite = t.gameObject;
            t.color = bgTintColor;
            // Depth -1 draws the dimmer before the popup's own widgets.
            t.depth = -1;
            UIUtil.SetSize(t, UIUtil.ScreenWidth() * bgScale + 100f, UIUtil.ScreenHeight() * bgScale + 100f);
            Util.SetLocalZ(t.cachedTransform, 10f);

            TweenAlpha.Begin(t.gameObject, 0.15f, targetAlpha);
        }

        #region Title scale animation

        // Both animations are added once, kept after they finish, and replayed on every
        // activation.
        if (_animAlpha == null)
        {
            _animAlpha = gameObject.AddComponent<UIAnimationAlphaPanel>().Setup(0f, 1f, 0f, 0.6f, Interpolators.EasingType.Linear);
            _animAlpha.destroyOnFinish = false;
        }
        _animAlpha.Play();

        #endregion

        #region Container animation

        if (_animScale == null)
        {
            _animScale = gameObject.AddComponent<UIAnimationScaleAbsolute>().Setup(0.01f, 1f, 0f, 0.6f, Interpolators.EasingType.ExponentialOut);
            _animScale.destroyOnFinish = false;
        }
        _animScale.Play();

        #endregion
    }

    protected override void OnActivate()
    {
        AddScalingEffects();
    }

    protected override void OnDeactivate()
    {
        if (m_WhiteSprite != null)
        {
            TweenAlpha ta = m_WhiteSprite.GetComponent<TweenAlpha>();
            if (ta != null)
            {
                ta.Reset();
                ta.enabled = false;
            }
        }

        base.OnDeactivate();
    }

    protected void PauseEffect()
    {
        if (_animAlpha != null)
        {
            _animAlpha.Pause();
        }

        if (_animScale != null)
        {
            _animScale.Pause();
        }
    }

    protected void ResumeEffect()
    {
        if (_animAlpha != null)
        {
            _animAlpha.Resume();
        }

        if (_animScale != null)
        {
            _animScale.Resume();
        }
    }
}
