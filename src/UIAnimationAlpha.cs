using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("NGUI/Animation/Alpha")]
public class UIAnimationAlpha : UIAnimation
{
	public float from;

	public float to = 1f;

	/// <summary>
	/// Multiplies each widget's own alpha, as it was when first played, instead of replacing it.
	/// </summary>
	public bool multiplyOriginal = true;

	public bool animateChildren = true;

	public bool includeInactive;

	private UIWidget[] _widgets;

	private Dictionary<UIWidget, float> _originalAlphas = new Dictionary<UIWidget, float>();

	public UIAnimationAlpha Setup(float from, float to, float delay, float duration, Interpolators.EasingType easingType)
	{
		this.from = from;
		this.to = to;
		return base.Setup(delay, duration, easingType) as UIAnimationAlpha;
	}

	protected virtual UIWidget[] CollectWidgets()
	{
		return animateChildren ? GetComponentsInChildren<UIWidget>(includeInactive) : GetComponents<UIWidget>();
	}

	protected override void OnPlay()
	{
		_widgets = CollectWidgets();
		foreach (UIWidget widget in _widgets)
		{
			if (!_originalAlphas.ContainsKey(widget))
			{
				_originalAlphas[widget] = widget.alpha;
			}
		}
	}

	protected override void OnUpdate(float factor)
	{
		float alpha = Mathf.Lerp(from, to, factor);
		foreach (UIWidget widget in _widgets)
		{
			if (widget != null)
			{
				widget.alpha = multiplyOriginal ? (_originalAlphas[widget] * alpha) : alpha;
			}
		}
	}
}
