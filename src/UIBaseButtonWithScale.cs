/*
 * While pressed, scales the button to pressScale times the scale saved by ResetOriginalScale, and
 * tweens back on release, over 0.2 seconds with ease-in-out.
 */
using UnityEngine;

public class UIBaseButtonWithScale : UIBaseButton
{
    public float pressScale = 0.9f;

    protected override void OnPress(bool isPressed)
    {
        base.OnPress(isPressed);

        TweenScale.Begin(gameObject, 0.2f, isPressed ? _originalScale * pressScale : _originalScale).method = UITweener.Method.EaseInOut;
    }
}
