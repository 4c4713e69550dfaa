using UnityEngine;

/// <summary>
/// Tweens the outline of the object's label: the outline is turned on in the given colour and its
/// distance moves from none to the given distance, shaped by the curve; at the end the label gets
/// its own effect back.
/// </summary>
public class TweenLabelOutline : UITweener
{
	public Vector2 from = Vector2.zero;

	public Vector2 to = Vector2.zero;

	public Color color = Color.white;

	private UILabel mLabel;

	private UILabel.Effect mEffectStyle;

	private Vector2 mEffectDistance;

	private Color mEffectColor;

	private bool mSaved;

	public UILabel cachedLabel
	{
		get
		{
			if (this.mLabel == null)
			{
				this.mLabel = base.GetComponent<UILabel>();
			}
			return this.mLabel;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		UILabel label = this.cachedLabel;
		if (label == null)
		{
			return;
		}
		if (!this.mSaved)
		{
			this.mSaved = true;
			this.mEffectStyle = label.effectStyle;
			this.mEffectDistance = label.effectDistance;
			this.mEffectColor = label.effectColor;
		}
		if (isFinished)
		{
			label.effectStyle = this.mEffectStyle;
			label.effectDistance = this.mEffectDistance;
			label.effectColor = this.mEffectColor;
			this.mSaved = false;
			return;
		}
		label.effectStyle = UILabel.Effect.Outline;
		label.effectColor = this.color;
		label.effectDistance = Vector2.Lerp(this.from, this.to, factor);
	}

	public static TweenLabelOutline Begin(GameObject go, float duration, Vector2 distance, Color color, UITweener.OnFinished onFinished = null)
	{
		TweenLabelOutline comp = UITweener.Begin<TweenLabelOutline>(go, duration);
		comp.from = Vector2.zero;
		comp.to = distance;
		comp.color = color;
		comp.onFinished = onFinished;
		comp.FinishIfInstant();
		return comp;
	}

	/// <summary>
	/// Whether an outline tween is still playing on the object.
	/// </summary>
	public static bool IsRunning(GameObject go)
	{
		TweenLabelOutline comp = go.GetComponent<TweenLabelOutline>();
		return comp != null && comp.enabled;
	}
}
