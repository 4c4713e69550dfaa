using UnityEngine;

[AddComponentMenu("NGUI/Animation/Scale (Absolute)")]
public class UIAnimationScaleAbsolute : UIAnimationScale
{
	public Vector3 from = Vector3.one;

	public Vector3 to = Vector3.one;

	public UIAnimationScaleAbsolute Setup(float from, float to, float delay, float duration, Interpolators.EasingType easingType)
	{
		// The scale is uniform in x and y. z is set to 1 and not kept from the transform.
		return Setup(new Vector3(from, from, 1f), new Vector3(to, to, 1f), delay, duration, easingType);
	}

	public UIAnimationScaleAbsolute Setup(Vector2 from, Vector2 to, float delay, float duration, Interpolators.EasingType easingType)
	{
		return Setup(new Vector3(from.x, from.y, 1f), new Vector3(to.x, to.y, 1f), delay, duration, easingType);
	}

	public UIAnimationScaleAbsolute Setup(Vector3 from, Vector3 to, float delay, float duration, Interpolators.EasingType easingType)
	{
		this.from = from;
		this.to = to;
		return base.Setup(delay, duration, easingType) as UIAnimationScaleAbsolute;
	}

	protected override void OnPlay()
	{
		// from and to are copied into the base fields on play, so edits made after Setup still
		// take effect.
		scaleFrom = from;
		scaleTo = to;
	}
}
