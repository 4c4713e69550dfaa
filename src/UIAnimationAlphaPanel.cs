using UnityEngine;

/// <summary>
/// Fades everything under this object together, inactive widgets included, as a panel's alpha
/// would.
/// </summary>
[AddComponentMenu("NGUI/Animation/Alpha (Panel)")]
public class UIAnimationAlphaPanel : UIAnimationAlpha
{
	public new UIAnimationAlphaPanel Setup(float from, float to, float delay, float duration, Interpolators.EasingType easingType)
	{
		return base.Setup(from, to, delay, duration, easingType) as UIAnimationAlphaPanel;
	}

	protected override UIWidget[] CollectWidgets()
	{
		return GetComponentsInChildren<UIWidget>(true);
	}
}
