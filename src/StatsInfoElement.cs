/*
 * One stat row made of a name label, a value label, an optional second value label and a two-value
 * progress bar. SetInfo compares a current value with an alternative one, picks label colours and
 * text by mode, and stores both values as fractions of the maximum. Update then eases the bar's
 * two values toward those fractions each frame. PlayAppearAnimation fades the row in, types out
 * the name and stretches the divider line, and restarts the bar from below empty.
 */
using UnityEngine;

public class StatsInfoElement : NUIElement {
	public enum Mode {
		Compare,
		Override,
		Secondary
	}

	UIAnimationList _anims = new UIAnimationList(16);

	StatsProgressBar _progressBar;
	UISprite _statBack;
	UISprite _line;
	UILabel _statLabel;
	UILabel _valLabel;
	UILabel _alternativeValLabel;

	float _maxValue;
	float _val;   // 0 - 1
	float _valSmoothed; // 0 - 1 (interpolated in Update())
	float _alternativeVal; // 0 - 1
	float _alternativeValSmoothed; // 0 - 1 (interpolated in Update())

	float _prevVal;
	float _prevAlternativeVal;

	/// <summary>
	/// The range that displayed numbers are remapped into; a 0 in either bound turns remapping off.
	/// </summary>
	float _minValSubstitute;
	float _maxValSubstitute;

	void Awake() {
		GetComponent(ref _progressBar, "StatsProgressBar");
		GetComponent(ref _statLabel, "StatLabel");
		GetComponent(ref _valLabel, "ValLabel");
		GetComponent(ref _alternativeValLabel, "AlternativeValLabel");
		GetComponent(ref _line, "Line");
	}

	public void SetInfo(string name, float val, float alternativeVal, float maxVal, Mode mode, bool blueMinus) {
		SetInfo(name, val, alternativeVal, maxVal, mode, null, Color.white, blueMinus);
	}

	public void SetInfo(string name, float val, float alternativeVal, float maxVal, Mode mode, string iconSprite, Color iconColor, bool blueMinus) {
		_anims.StopAndClear();

		_statLabel.text = name;

		// Values that are equal to one decimal place count as equal: 12.34 and 12.26 both round to
		// 123. The current value is then replaced by the alternative, so no difference is drawn.
		bool bEqual = Mathf.RoundToInt(10 * val) == Mathf.RoundToInt(10 * alternativeVal);

		if (bEqual) {
			val = alternativeVal;
		}

		_maxValue = maxVal;

		if (mode == Mode.Compare || mode == Mode.Secondary) {
			_valLabel.color = Color.white;
			_alternativeValLabel.color = alternativeVal > val ? Main.Instance.Nui.colors.statsPositive : Main.Instance.Nui.colors.statsNegative;
			SetVals(val, alternativeVal);

			_alternativeValLabel.gameObject.SetActive(!bEqual);
		} else if (mode == Mode.Override) {
			// Override mode shows only the difference, in the main label. For example, 10 against
			// 12.5 reads "+ 2.5" in the positive colour. A drop uses blue when blueMinus is set,
			// and equal values show the plain number.
			_valLabel.color = bEqual ? Color.white : (alternativeVal > val) ? Main.Instance.Nui.colors.statsPositive : blueMinus ? Main.Instance.Nui.colors.statsBlue : Main.Instance.Nui.colors.statsNegative;

			string sign = bEqual ? string.Empty : (alternativeVal > val) ? "+ " : "- ";

			_alternativeValLabel.gameObject.SetActive(false);

			float delta = bEqual ? alternativeVal : Mathf.Abs(alternativeVal - val);
			_valLabel.text = sign + delta.ToString("0.#");
		}

		// maxVal must be non-zero, since both fractions divide by it.
		_val = val / maxVal;
		_alternativeVal = alternativeVal / maxVal;

		// if alternative val is too close to val make the diff of 0.002f based on progress bar
		if (!bEqual && Mathf.Abs(_val - _alternativeVal) < 0.002f) {
			// For example, 0.5 against 0.5015 becomes 0.502.
			_alternativeVal = _val + Mathf.Sign(_alternativeVal - _val) * 0.002f;
		}

		_progressBar.blueMinus = blueMinus;

		if (mode == Mode.Secondary) {
			UIUtil.SetActive(_valLabel, false);

		} else {
			UIUtil.SetActive(_valLabel, true);
		}
	}

	public void SetSubstituteValues(float min, float max) {
		_minValSubstitute = min;
		_maxValSubstitute = max;
	}

	void SetVals(float val, float? alternativeVal) {
		// Maps a value from 0..maxValue onto the substitute range: 50 of 100 with a range of
		// 10..30 gives 50 * 20 / 100 + 10 = 20.
		if (_minValSubstitute != 0 && _maxValSubstitute != 0) {
			val = ((val * (_maxValSubstitute - _minValSubstitute)) / _maxValue) + _minValSubstitute;
		}

		UIAnimationCountText valCounter = _valLabel.gameObject.GetOrAddComponent<UIAnimationCountText>();
		valCounter.destroyOnFinish = false;
		// Whole numbers are counted with rounding; the label animates from the last shown value
		// over 0.33 s.
		valCounter.round = (Mathf.Ceil(val) == val);
		valCounter.Setup(_prevVal, val, 0f, 0.33f, Interpolators.EasingType.SinusoidalOut, (v) => { return v.ToString("0.#"); });
		valCounter.Play();
		_prevVal = val;

		if (alternativeVal.HasValue) {
			float alVal = alternativeVal.Value;
			
			if (_minValSubstitute != 0 && _maxValSubstitute != 0) {
				alVal = ((alVal * (_maxValSubstitute - _minValSubstitute)) / _maxValue) + _minValSubstitute;
			}

			UIAnimationCountText alternativeValCounter = _alternativeValLabel.gameObject.GetOrAddComponent<UIAnimationCountText>();
			alternativeValCounter.destroyOnFinish = false;
			alternativeValCounter.round = (Mathf.Ceil(alVal) == alVal);
			alternativeValCounter.Setup(_prevAlternativeVal, alVal, 0f, 0.33f, Interpolators.EasingType.SinusoidalOut, (v) => { return v.ToString("0.#"); });
			alternativeValCounter.Play();
			_prevAlternativeVal = alVal;
		}
	}

	public void ResetSmooth() {
		// -1 lies outside 0..1, so the next Update moves the bar up from below empty toward its
		// target.
		_valSmoothed = -1f;
		_alternativeValSmoothed = -1f;
	}

	float smoothDamping {
		// With advanced animations off, the huge factor pushes Lerp's t above 1, which Lerp
		// clamps, so the bar reaches its target in one frame.
		get { return Main.Instance.QualitySetter.AdvancedUIAnimations ? 10f : 1000000f; }
	}

	void Update() {
		if (Mathf.Abs(_valSmoothed - _val) > 0.001f) {
			_valSmoothed = Mathf.Lerp(_valSmoothed, _val, Time.deltaTime * smoothDamping);
			_progressBar.progressValue = _valSmoothed;
		}

		if (Mathf.Abs(_alternativeValSmoothed - _alternativeVal) > 0.001f) {
			_alternativeValSmoothed = Mathf.Lerp(_alternativeValSmoothed, _alternativeVal, Time.deltaTime * smoothDamping);
			_progressBar.alternativeProgressValue = _alternativeValSmoothed;
		}
	}

	public void PlayAppearAnimation(float delay) {
		if (_anims.IsPlaying()) {
			return;
		}

		_anims.StopAndClear();

		ResetSmooth();

		// Fades the row and its children, inactive ones included, from nearly transparent. The
		// name starts typing 0.3 s after the fade begins and is distorted 0.1 s after that, while
		// the line grows from flat to full height over 0.4 s.
		UIAnimationAlpha alphaAnim = this.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, delay, 0.3f, Interpolators.EasingType.BackIn);
		alphaAnim.animateChildren = true;
		alphaAnim.includeInactive = true;
		_anims.Add(alphaAnim);

		_anims.Add(_statLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
		_anims.Add(AnimationPresets.SetupPresetForText(_statLabel.gameObject.AddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.3f, Interpolators.EasingType.Linear));

		_anims.Add(_line.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(1f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));

		_anims.ForEach(a => { a.Play(); });
	}
}
