/*
 * A progress bar that keeps an arrow at the end of its fill. The arrow is placed from the bar's
 * scaled pivot plus the fill width and an offset, and the fill width is at least 20, so even an
 * empty bar puts the arrow 20 units in.
 */
using System.Linq;

using UnityEngine;

public class XPProgressBar : UIProgressBarWithBack {
	private UISprite _arrow;
	[Compact]
	public Vector2 arrowOffset = Vector2.zero;

	protected override void Awake() {
		GetComponent(ref _arrow, "Arrow");

		base.Awake();
	}

	protected override void UpdateState() {
		base.UpdateState();

		Vector2 barScale = bar.transform.localScale;
		Vector2 barScaledPivot = Vector2.Scale(bar.pivotOffset, barScale);
		Vector2 arrowPos = barScaledPivot + new Vector2(GetBarWidth(), 0) + arrowOffset;

		_arrow.transform.localPosition = bar.transform.localPosition + new Vector3(arrowPos.x, arrowPos.y, -5);
	}

    public override float GetBarWidth() {
        return Mathf.Max(base.GetBarWidth(), 20f);
    }
}
