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

	private List<UIWidget> _addedWidgets = new List<UIWidget>();

	private List<UIWidget> _excludedWidgets = new List<UIWidget>();

	/// <summary>
	/// Recorded on first play only and never refreshed, so replays do not compound. An original of
	/// 0.8 with to = 0.5 ends at 0.4 every time.
	/// </summary>
	private Dictionary<UIWidget, float> _originalAlphas = new Dictionary<UIWidget, float>();

	public UIAnimationAlpha Setup(float from, float to, float delay, float duration, Interpolators.EasingType easingType)
	{
		this.from = from;
		this.to = to;
		return base.Setup(delay, duration, easingType) as UIAnimationAlpha;
	}

	/// <summary>
	/// Fades widget too, wherever it is; null is ignored.
	/// </summary>
	public void AddWidget(UIWidget widget)
	{
		if (widget != null && !_addedWidgets.Contains(widget))
		{
			_addedWidgets.Add(widget);
		}
	}

	/// <summary>
	/// Leaves widget out of the fade.
	/// </summary>
	public void ExcludeWidget(UIWidget widget)
	{
		if (widget != null && !_excludedWidgets.Contains(widget))
		{
			_excludedWidgets.Add(widget);
		}
	}

	protected virtual UIWidget[] CollectWidgets()
	{
		return animateChildren ? GetComponentsInChildren<UIWidget>(includeInactive) : GetComponents<UIWidget>();
	}

	protected override void OnPlay()
	{
		// Collected again on each play, so children added since the last play are picked up.
		List<UIWidget> widgets = new List<UIWidget>(CollectWidgets());
		foreach (UIWidget widget in _addedWidgets)
		{
			if (!widgets.Contains(widget))
			{
				widgets.Add(widget);
			}
		}
		// Runs after added widgets are merged, so exclusion wins over AddWidget. Destroyed widgets
		// are dropped here too.
		widgets.RemoveAll((UIWidget w) => w == null || _excludedWidgets.Contains(w));
		_widgets = widgets.ToArray();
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
		// With from 0, to 1 and factor 0.5, alpha is 0.5.
		float alpha = Mathf.Lerp(from, to, factor);
		foreach (UIWidget widget in _widgets)
		{
			// Skips widgets destroyed since OnPlay.
			if (widget != null)
			{
				widget.alpha = multiplyOriginal ? (_originalAlphas[widget] * alpha) : alpha;
			}
		}
	}
}
