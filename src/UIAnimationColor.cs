using UnityEngine;

[AddComponentMenu("NGUI/Animation/Color")]
public class UIAnimationColor : UIAnimation
{
	public Color from = Color.white;

	public Color to = Color.white;

	private UIWidget _widget;

	public UIAnimationColor Setup(Color from, Color to, float delay, float duration, Interpolators.EasingType easingType)
	{
		this.from = from;
		this.to = to;
		return base.Setup(delay, duration, easingType) as UIAnimationColor;
	}

	protected override void OnPlay()
	{
		// Looked up again on each play, on this object only, never on children.
		_widget = GetComponent<UIWidget>();
	}

	/// <summary>
	/// Does nothing without a widget on this object.
	/// </summary>
	protected override void OnUpdate(float factor)
	{
		if (_widget != null)
		{
			// Lerps all four channels, alpha included. Factor 0 gives from, 1 gives to.
			_widget.color = Color.Lerp(from, to, factor);
		}
	}
}
