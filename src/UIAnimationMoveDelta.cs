using UnityEngine;

/// <summary>
/// Moves by delta from where the object is when played.
/// </summary>
[AddComponentMenu("NGUI/Animation/Move (Delta)")]
public class UIAnimationMoveDelta : UIAnimation
{
	public Vector2 delta;

	private Vector3 _start;

	public UIAnimationMoveDelta Setup(float deltaX, float deltaY, float delay, float duration, Interpolators.EasingType easingType)
	{
		delta = new Vector2(deltaX, deltaY);
		return base.Setup(delay, duration, easingType) as UIAnimationMoveDelta;
	}

	protected override void OnPlay()
	{
		// The start is captured on play, not at Setup, so the move is relative to wherever the
		// object is when it starts.
		_start = base.transform.localPosition;
	}

	protected override void OnUpdate(float factor)
	{
		base.transform.localPosition = _start + (Vector3)(delta * factor);
	}
}
