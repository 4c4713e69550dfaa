using UnityEngine;

[AddComponentMenu("NGUI/Animation/Move (Absolute)")]
public class UIAnimationMoveAbsolute : UIAnimation
{
	public Vector3 from;

	public Vector3 to;

	/// <summary>
	/// Moves in x and y only; z stays as it is when set up.
	/// </summary>
	public UIAnimationMoveAbsolute Setup(Vector2 from, Vector2 to, float delay, float duration, Interpolators.EasingType easingType)
	{
		float z = base.transform.localPosition.z;
		// z is read from the transform at Setup time and kept fixed for the whole move, so the
		// move stays flat in x and y.
		return Setup(new Vector3(from.x, from.y, z), new Vector3(to.x, to.y, z), delay, duration, easingType);
	}

	public UIAnimationMoveAbsolute Setup(Vector3 from, Vector3 to, float delay, float duration, Interpolators.EasingType easingType)
	{
		this.from = from;
		this.to = to;
		return base.Setup(delay, duration, easingType) as UIAnimationMoveAbsolute;
	}

	protected override void OnUpdate(float factor)
	{
		// A factor of 0 gives from and 1 gives to. For example, from (0,0), to (10,0) and factor
		// 0.5 give (5,0).
		base.transform.localPosition = from + (to - from) * factor;
	}
}
