/*
 * Scales an object relative to its scale at the moment play starts. Setup stores multipliers in
 * from and to, and OnPlay turns them into the absolute scaleFrom and scaleTo values inherited from
 * UIAnimationScale.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Animation/Scale (Relative)")]
public class UIAnimationScaleRelative : UIAnimationScale {
    [Compact]
    public Vector2 from = Vector2.one;

    [Compact]
    public Vector2 to = Vector2.one;

    public UIAnimationScaleRelative Setup (
        float to,
        float delay,
        float duration,
        Interpolators.EasingType easingType
    ) {
        // Leaving out from uses 1, so the animation starts at the current scale.
        return Setup(1.0f, to, delay, duration, easingType);
    }
    
    public UIAnimationScaleRelative Setup (
        float from,
        float to,
        float delay,
        float duration,
        Interpolators.EasingType easingType
    ) {
        // A single float scales x and y by the same amount.
        return Setup(new Vector2(from, from), new Vector2(to, to), delay, duration, easingType);
    }
    
    public UIAnimationScaleRelative Setup (
        Vector2 to,
        float delay,
        float duration,
        Interpolators.EasingType easingType
    ) {
        return Setup(Vector2.one, to, delay, duration, easingType);
    }
    
    public UIAnimationScaleRelative Setup (
        Vector2 from,
        Vector2 to,
        float delay,
        float duration,
        Interpolators.EasingType easingType
    ) {
        this.from = from;
        this.to = to;
        return base.Setup(delay, duration, easingType) as UIAnimationScaleRelative;
    }

    protected override void OnPlay() {
        var localScale = this.cachedTransform.localScale;
        // Only x and y are multiplied, and z keeps its current value. With localScale (2,2,1),
        // from (1,1) and to (1.5,0.5), scaleFrom is (2,2,1) and scaleTo is (3,1,1).
        this.scaleFrom = new Vector3(localScale.x * from.x, localScale.y * from.y, localScale.z);
        this.scaleTo = new Vector3(localScale.x * to.x, localScale.y * to.y, localScale.z);
    }
}
