/*
 * Fades a full-screen tinted texture between transparent and opaque. Open places the window at
 * Overlay priority. The FadeIn and FadeOut overloads all pass to Fade or FadeCustom, which set
 * colour, duration and alpha range on the shared alpha animation and then play it. Fading in
 * enables the window's BoxCollider so input below is blocked, and fading out disables it. When the
 * animation ends, OnFinish closes the window after a fade out and reports which direction finished
 * through onFadeComplete.
 */
using System;
using UnityEngine;

/// <summary>
/// Class that handles fade to/from black screen
/// </summary>
public class FaderWindow : NUIWindow
{
    //////////////////////////////////////////////////////////////////////////////////////////
    // delegate methods
    //////////////////////////////////////////////////////////////////////////////////////////

    public enum State
    {
        FadeIn = 0,
        FadeOut = 1
    }

    public event Action<FaderWindow.State> onFadeComplete;

    //////////////////////////////////////////////////////////////////////////////////////////
    // private attributes
    //////////////////////////////////////////////////////////////////////////////////////////
    private UIAnimationAlpha _animationAlpha;

    /// <summary>
    /// Direction is read back from the animation's target alpha rather than stored. Fade(true, ...)
    /// sets to = 1 and counts as fading in, while FadeOut sets to = 0 and counts as fading out.
    /// </summary>
    public bool IsFadingIn()
    {
        // We assuming that if we don't fading out, then we are fading in.
        return _animationAlpha.to > 0.9f;
    }

    public bool IsFadingOut()
    {
        return !IsFadingIn();
    }

    public bool IsFading()
    {
        return _animationAlpha.isPlaying;
    }

    public float fadeProgress
    {
        get { return _animationAlpha.factor;  }
    }

    public static FaderWindow Open()
    {
        return NUIWindow.Open<FaderWindow>();
    }

    public override DepthOrderPriority GetDepthOrderPriority()
    {
        return DepthOrderPriority.Overlay;
    }

    private void Awake()
    {
        // Requires a child UITexture. destroyOnFinish is cleared so the same animation component
        // survives each fade and can be replayed by later calls.
        _animationAlpha = Util.GetOrAddComponent<UIAnimationAlpha>(GetComponentInChildren<UITexture>().gameObject);
        _animationAlpha.onFinish += OnFinish;
        _animationAlpha.destroyOnFinish = false;
    }

    private void OnFinish()
    {
        // A finished fade out leaves the screen transparent, so the window removes itself. The
        // event is still raised after the close.
        if (IsFadingOut())
        {
            Close();
        }

        if (onFadeComplete != null)
        {
            onFadeComplete(IsFadingOut() ? State.FadeOut : State.FadeIn);
        }
    }

    public void FadeOut(float fadeTime)
    {
        Fade(false, fadeTime, Color.black);
    }

    public void FadeOut(float fadeTime, Color color)
    {
        Fade(false, fadeTime, color);
    }

    public void FadeOut(float fadeTime, Color color, float a, Interpolators.EasingType easingType)
    {
        FadeCustom(false, fadeTime, color, a, easingType);
    }

    public void FadeIn(float fadeTime, Color color)
    {
        Fade(true, fadeTime, color);
    }

    public void FadeIn(float fadeTime)
    {
        Fade(true, fadeTime, Color.black);
    }

    //////////////////////////////////////////////////////////////////////////////////////////
    // internal logic
    //////////////////////////////////////////////////////////////////////////////////////////

    private void Fade(bool fadeIn, float duration, Color color)
    {
        UIWidget widget = _animationAlpha.gameObject.GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.color = color;
        }

        _animationAlpha.duration = duration;
        _animationAlpha.from = fadeIn ? 0 : 1;
        _animationAlpha.to = fadeIn ? 1 : 0;

        _animationAlpha.Play();

        // The collider is added by the window manager for input-blocking windows. It swallows
        // touches only while the screen darkens or stays dark.
        GetComponent<BoxCollider>().enabled = fadeIn;
        RefreshPanel();
    }

    private void FadeCustom(bool fadeIn, float duration, Color color, float a, Interpolators.EasingType easingType)
    {
        UIWidget widget = _animationAlpha.gameObject.GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.color = color;
        }

        _animationAlpha.duration = duration;
        // Here the opaque end is the given alpha a instead of 1, and the easing type is set
        // explicitly.
        _animationAlpha.from = fadeIn ? 0 : a;
        _animationAlpha.to = fadeIn ? a : 0;
        _animationAlpha.easingType = easingType;

        _animationAlpha.Play();

        GetComponent<BoxCollider>().enabled = fadeIn;
        RefreshPanel();
    }
}
