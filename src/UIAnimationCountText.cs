using System;
using UnityEngine;

/// <summary>
/// Counts the label's number from one value to another, written by format.
/// </summary>
public class UIAnimationCountText : UIAnimation
{
	public float from;

	public float to;

	/// <summary>
	/// Counts in whole steps.
	/// </summary>
	public bool round;

	public Func<float, string> format;

	private UILabel _label;

	public UIAnimationCountText Setup(float from, float to, float delay, float duration, Interpolators.EasingType easingType, Func<float, string> format)
	{
		this.from = from;
		this.to = to;
		this.format = format;
		return base.Setup(delay, duration, easingType) as UIAnimationCountText;
	}

	protected override void OnPlay()
	{
		_label = GetComponent<UILabel>();
	}

	/// <summary>
	/// Without a format the number is written as it is, e.g. 12.5 as "12.5".
	/// </summary>
	protected override void OnUpdate(float factor)
	{
		if (_label == null)
		{
			return;
		}
		float value = Mathf.Lerp(from, to, factor);
		if (round)
		{
			value = Mathf.Round(value);
		}
		_label.text = (format != null) ? format(value) : value.ToString();
	}
}
