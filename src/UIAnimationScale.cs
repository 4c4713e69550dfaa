using UnityEngine;

/// <summary>
/// Scales the transform from scaleFrom to scaleTo; subclasses set both in OnPlay.
/// </summary>
public abstract class UIAnimationScale : UIAnimation
{
	protected Vector3 scaleFrom = Vector3.one;

	protected Vector3 scaleTo = Vector3.one;

	private Transform _cachedTransform;

	public Transform cachedTransform
	{
		get
		{
			if (_cachedTransform == null)
			{
				_cachedTransform = base.transform;
			}
			return _cachedTransform;
		}
	}

	/// <summary>
	/// Unclamped, so back and elastic easings overshoot the end scale.
	/// </summary>
	protected override void OnUpdate(float factor)
	{
		cachedTransform.localScale = scaleFrom + (scaleTo - scaleFrom) * factor;
	}
}
