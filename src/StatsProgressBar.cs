
/*
 * A progress bar that also shows a second value. A gain draws a plus bar from the main bar's start
 * out to the alternative value. A loss draws a red or blue segment, sized to the amount lost, just
 * past the main bar's end. Setting alternativeProgressValue or blueMinus redraws at once, and
 * every arrow sprite stays hidden.
 */
using UnityEngine;

public class StatsProgressBar : UIProgressBarWithBack {
	private const float minBarWidth = 1f;

	private UISprite _arrow;
	private UISprite _arrowPlus;
	private UISprite _arrowMinus;
	private UISprite _arrowBlue;
	private UISprite _barPlus;
	private UISprite _barMinus;
	private UISprite _barBlue;

	[Compact]
	public Vector3 arrowOffset = Vector3.zero;

	private float _alternativeProgressValue;
	public bool blueMinus {
		get { return _blueMinus; }
		set {
			_blueMinus = value;
			UpdateState();
		}
	}
	private bool _blueMinus;
	public float alternativeProgressValue {
		get { return _alternativeProgressValue; }
		set {
			// Clamped to 0..1, so out-of-range inputs are pinned to the ends.
			_alternativeProgressValue = Mathf.Clamp01(value);
			UpdateState();
		}
	}

	protected override void Awake() {
		GetComponent(ref _arrow, "Arrow");
		GetComponent(ref _arrowPlus, "ArrowPlus");
		GetComponent(ref _arrowMinus, "ArrowMinus");
		GetComponent(ref _arrowBlue, "ArrowBlue");
		GetComponent(ref _barPlus, "BarPlus");
		GetComponent(ref _barMinus, "BarMinus");
		GetComponent(ref _barBlue, "BarBlue");

		base.Awake();
	}

	protected override void UpdateState() {
		base.UpdateState();

		float barWidth = GetBarWidth();

		// A bar of 1 unit or less is hidden rather than drawn as a stub.
		bool isBarVisible = barWidth > minBarWidth;
		bar.gameObject.SetActive(isBarVisible);

		const float inaccuracyForDisplay = 0.001f;
		// A loss counts only once it is worth at least one unit of width. With a maximum width of
		// 200, that is a drop of 0.005.
		float inaccuracyForInversion = -1f / barMaxWidth;
		float barProgressDeltaAlternative = alternativeProgressValue - progressValue;

		if (barProgressDeltaAlternative > inaccuracyForDisplay) {
			float barWidthPlus = Mathf.Max(minBarWidth,
				barMaxWidth * (progressValue + barProgressDeltaAlternative));

			UIUtil.SetWidth(_barPlus, barWidthPlus);
			_barPlus.transform.localPosition = bar.transform.localPosition;
		} else if (barProgressDeltaAlternative <= inaccuracyForInversion) {
			float barDeltaWidthMinus = Mathf.Max(minBarWidth,
				barMaxWidth * -barProgressDeltaAlternative);

			UIUtil.SetWidth(_barMinus, barDeltaWidthMinus);
			_barMinus.transform.localPosition =
					bar.transform.localPosition + new Vector3(barWidth, 0, 0);

			UIUtil.SetWidth(_barBlue, barDeltaWidthMinus);
			_barBlue.transform.localPosition =
				bar.transform.localPosition + new Vector3(barWidth, 0, 0);
		}

		_barPlus.gameObject.SetActive(barProgressDeltaAlternative >= inaccuracyForDisplay);
		_arrowPlus.gameObject.SetActive(false);

		// blueMinus picks which of the two identically sized loss segments is shown.
		_barMinus.gameObject.SetActive(barProgressDeltaAlternative <= inaccuracyForInversion && !blueMinus);
		_arrowMinus.gameObject.SetActive(false);

		_barBlue.gameObject.SetActive(barProgressDeltaAlternative <= inaccuracyForInversion && blueMinus);
		_arrowBlue.gameObject.SetActive(false);
	}
}
