/*
 * Interpolates the fillAmount of this object's UISprite between from and to. Without a sprite,
 * updates do nothing.
 */
using UnityEngine;

public class UIAnimationSpriteFillAmount : UIAnimation {
    public float from;
    public float to = 1f;

    private UISprite _sprite;

    public UIAnimationSpriteFillAmount Setup(
        float from,
        float to,
        float delay,
        float duration,
        Interpolators.EasingType easingType
    ) {
        this.from = from;
        this.to = to;
        return base.Setup(delay, duration, easingType) as UIAnimationSpriteFillAmount;
    }

    protected override void OnPlay() {
        _sprite = GetComponent<UISprite>();
    }

    protected override void OnUpdate(float factor) {
        if (_sprite != null) {
            // A linear blend that this code does not clamp. With from 0 and to 1, a factor of 0.3
            // gives 0.3.
            _sprite.fillAmount = from * (1f - factor) + to * factor;
        }
    }
}
