/*
 * Scrolls a UITexture vertically by animating the y of its uvRect from from to to. x, width and
 * height are left untouched.
 */
using UnityEngine;

public class UIAnimationTextureRectY : UIAnimation {
    public float from;
    public float to = 1f;

    private UITexture _texture;

    public UIAnimationTextureRectY Setup(
        float from,
        float to,
        float delay,
        float duration,
        Interpolators.EasingType easingType
    ) {
        this.from = from;
        this.to = to;
        return base.Setup(delay, duration, easingType) as UIAnimationTextureRectY;
    }

    protected override void OnPlay() {
        _texture = GetComponent<UITexture>();
    }

    protected override void OnUpdate(float factor) {
        if (_texture != null) {
            // uvRect is a Rect struct, so it is copied, changed and assigned back. Mathf.Lerp
            // clamps factor to 0..1.
            var rect = _texture.uvRect;
            rect.y = Mathf.Lerp(from, to, factor);
            _texture.uvRect = rect;
        }
    }
}
