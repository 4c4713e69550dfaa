using UnityEngine;

/// <summary>
/// Moves in from an offset to the place the object had when this component was added.
/// </summary>
[AddComponentMenu("NGUI/Animation/Move (Here)")]
public class UIAnimationMoveHere : UIAnimation
{
	public Vector2 offset;

	private Vector3 _here;

	public UIAnimationMoveHere Setup(float offsetX, float offsetY, float delay, float duration, Interpolators.EasingType easingType)
	{
		offset = new Vector2(offsetX, offsetY);
		return base.Setup(delay, duration, easingType) as UIAnimationMoveHere;
	}

	private void Awake()
	{
		_here = base.transform.localPosition;
	}

	protected override void OnUpdate(float factor)
	{
		base.transform.localPosition = _here + (Vector3)(offset * (1f - factor));
	}
}
