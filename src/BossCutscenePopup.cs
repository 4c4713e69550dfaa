/*
 * Plays a timed boss introduction in three phases: an identifying phase that blinks the title and
 * shuffles a portrait grid and a selector, an unroll phase that grows two backgrounds, and a
 * WANTED phase that shows the boss's name, portrait and generated stats. Awake finds the child
 * widgets and records the prefab's starting layout. OnActivate hides the dossier parts and
 * restores that recorded layout, so every opening starts collapsed. Init must follow opening: it
 * fills in the content and then starts the Animate coroutine, which alone moves the popup through
 * the phases.
 */
using System;
using System.Collections;
using Zenmetor.SoundManager;
using UnityEngine;

public class BossCutscenePopup : NUIWindow
{
	/// <summary>
	/// Selects which stats block Init writes. Human gets age, height, weight and street; the other
	/// three share one format and differ only in the chassis line.
	/// </summary>
	public enum BossType
	{
		Human,
		Robot,
		Drone,
		Chicken
	}

	private UIAnchorCustom _titleAnchor;

	private UILabel _titleLabel;

	private UISpriteCustom _titleLine;

	private UILabel _nameLabel;

	private UILabel _textLabel;

	private UISprite _line;

	private UITexture _portrait;

	private UISpriteCustom _portraitBG;

	private UISpriteCustom _background;

	private UISpriteCustom _upperBackground;

	private UISpriteCustom _upperSelector;

	private UITexture _upperPortraitList;

	private Vector2 _initialTitleAnchorOffset = Vector2.zero;

	private bool _initialPropertiesWasCaptured;

	/// <summary>
	/// The _initial fields hold the layout from before Animate changes it. ResetToInitialProperties
	/// writes back the heights and the title offset, and Animate resets the selector from
	/// _initialSelectorPosition on every shuffle.
	/// </summary>
	private float _initialBackgroundHeight;

	private float _initialUpperBackgroundHeight;

	private Vector3 _initialSelectorPosition = Vector3.zero;

	public static BossCutscenePopup Open()
	{
		return Open<BossCutscenePopup>();
	}

	private void Awake()
	{
		GetComponent(ref _titleAnchor, "Title");
		GetComponent(ref _titleLabel, "Title/Label");
		GetComponent(ref _titleLine, "Title/Line");
		GetComponent(ref _nameLabel, "NameLabel");
		GetComponent(ref _textLabel, "TextLabel");
		GetComponent(ref _line, "Line");
		GetComponent(ref _portrait, "Portrait");
		GetComponent(ref _portraitBG, "PortraitBG");
		GetComponent(ref _background, "Back");
		GetComponent(ref _upperBackground, "UpperBack");
		GetComponent(ref _upperPortraitList, "UpperPortraitList");
		GetComponent(ref _upperSelector, "UpperSelector");
		CaptureInitialProperties();
	}

	/// <summary>
	/// Recording only once matters: after a run, the widgets hold the unrolled heights (575 and
	/// 105) and the moved title offset, and capturing again would make those the new starting
	/// point.
	/// </summary>
	private void CaptureInitialProperties()
	{
		if (!_initialPropertiesWasCaptured)
		{
			_initialPropertiesWasCaptured = true;
			_initialBackgroundHeight = UIUtil.GetHeight(_background);
			_initialUpperBackgroundHeight = UIUtil.GetHeight(_upperBackground);
			_initialTitleAnchorOffset = _titleAnchor.offset;
			_initialSelectorPosition = _upperSelector.transform.localPosition;
		}
	}

	private void ResetToInitialProperties()
	{
		UIUtil.SetHeight(_background, _initialBackgroundHeight);
		UIUtil.SetHeight(_upperBackground, _initialUpperBackgroundHeight);
		_titleAnchor.offset = _initialTitleAnchorOffset;
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		CaptureInitialProperties();
		_nameLabel.gameObject.SetActive(false);
		_textLabel.gameObject.SetActive(false);
		_portrait.gameObject.SetActive(false);
		_portraitBG.gameObject.SetActive(false);
		_line.gameObject.SetActive(false);
		_upperSelector.gameObject.SetActive(true);
		_upperPortraitList.gameObject.SetActive(true);
		_titleLabel.gameObject.SetActive(true);
		_titleLine.gameObject.SetActive(true);
		_titleLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("IDENTIFYING");
		// Sizes the underline to the measured width of the localized text, so it fits a
		// translation of any length.
		UIUtil.SetWidth(_titleLine, UIUtil.GetTextSize(_titleLabel).x);
		// Undoes the heights and title offset left behind by an earlier run of Animate.
		ResetToInitialProperties();
		using (ISoundEffect soundEffect = SoundManager.Instance.GetEffect("rbc_boss_id"))
		{
			soundEffect.Play();
		}
	}

	public void Init(string name, string image, BossType bossType)
	{
		_nameLabel.text = name;
		string path = "Bosses/" + image;
		// The as cast leaves mainTexture null if nothing loads from Resources or the asset is not
		// a Texture.
		_portrait.mainTexture = Resources.Load(path, typeof(Texture)) as Texture;
		// Seeding the global generator with a hash of the image name gives the same invented stats
		// every time the same boss is shown. It also affects the draws Animate makes afterwards.
		UnityEngine.Random.seed = Util.JenkinsHash(image);
		BossType bossType2 = bossType;
		switch (bossType2)
		{
		case BossType.Human:
			// Integer Random.Range excludes its upper bound, so age is 27 to 42, height 5 to 6
			// feet and 0 to 11 inches, weight 170 to 239, and the street numbers are 1 to 99 and 1
			// to 49.
			_textLabel.text = string.Concat(new object[16]
			{
				Singleton<HdLocalizationManager>.Instance.Localize("Age: "), UnityEngine.Random.Range(27, 43), "\n", Singleton<HdLocalizationManager>.Instance.Localize("H: "), UnityEngine.Random.Range(5, 7), "'", UnityEngine.Random.Range(0, 12), "'' ", Singleton<HdLocalizationManager>.Instance.Localize("W: "), UnityEngine.Random.Range(170, 240),
				Singleton<HdLocalizationManager>.Instance.Localize(" LBS"), "\n", UnityEngine.Random.Range(1, 100), ", ", UnityEngine.Random.Range(1, 50), Singleton<HdLocalizationManager>.Instance.Localize(" STR., DETROIT")
			});
			break;
		case BossType.Robot:
			// The version is 1 to 7 dot 1 to 9, and the generation is four digits from 1 to 9
			// followed by two characters with codes 65 to 89.
			_textLabel.text = string.Concat(new object[13]
			{
				Singleton<HdLocalizationManager>.Instance.Localize("Chassis: Android\n"), Singleton<HdLocalizationManager>.Instance.Localize("Firmware: OCPNIX v"), UnityEngine.Random.Range(1, 8), ".", UnityEngine.Random.Range(1, 10), "\n", Singleton<HdLocalizationManager>.Instance.Localize("AI Generation: "), UnityEngine.Random.Range(1, 10), UnityEngine.Random.Range(1, 10), UnityEngine.Random.Range(1, 10), UnityEngine.Random.Range(1, 10),
				(char)UnityEngine.Random.Range(65, 90), (char)UnityEngine.Random.Range(65, 90)
			});
			break;
		case BossType.Drone:
			_textLabel.text = string.Concat(new object[13]
			{
				Singleton<HdLocalizationManager>.Instance.Localize("Chassis: UAV\n"), Singleton<HdLocalizationManager>.Instance.Localize("Firmware: OCPNIX v"), UnityEngine.Random.Range(1, 8), ".", UnityEngine.Random.Range(1, 10), "\n", Singleton<HdLocalizationManager>.Instance.Localize("AI Generation: "), UnityEngine.Random.Range(1, 10), UnityEngine.Random.Range(1, 10), UnityEngine.Random.Range(1, 10), UnityEngine.Random.Range(1, 10),
				(char)UnityEngine.Random.Range(65, 90), (char)UnityEngine.Random.Range(65, 90)
			});
			break;
		case BossType.Chicken:
			_textLabel.text = string.Concat(new object[13]
			{
				Singleton<HdLocalizationManager>.Instance.Localize("Chassis: Bipod\n"), Singleton<HdLocalizationManager>.Instance.Localize("Firmware: OCPNIX v"), UnityEngine.Random.Range(1, 8), ".", UnityEngine.Random.Range(1, 10), "\n", Singleton<HdLocalizationManager>.Instance.Localize("AI Generation: "), UnityEngine.Random.Range(1, 10), UnityEngine.Random.Range(1, 10), UnityEngine.Random.Range(1, 10), UnityEngine.Random.Range(1, 10),
				(char)UnityEngine.Random.Range(65, 90), (char)UnityEngine.Random.Range(65, 90)
			});
			break;
		}
		StartCoroutine(Animate());
	}

	/// <summary>
	/// Each phase is timed with TimeControl.realTimeDelta and advances one frame at a time through
	/// a single reused WaitForEndOfFrame.
	/// </summary>
	private IEnumerator Animate()
	{
		float identifyingTimeLeft = 1.5f;
		float portraitListUpdateTimeout = 0.1f;
		// 10π over the 1.5 s duration is about 20.9 rad/s, a cosine period of 0.3 s, so (1 +
		// cos)/2 swings the alpha between 0 and 1 five times in this phase.
		float identifyingAlphaAnimScale = (float)Math.PI * 10f / identifyingTimeLeft;
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		while (identifyingTimeLeft >= 0f)
		{
			identifyingTimeLeft -= TimeControl.realTimeDelta;
			_titleLabel.alpha = (1f + Mathf.Cos(TimeControl.realTime * identifyingAlphaAnimScale)) / 2f;
			portraitListUpdateTimeout -= TimeControl.realTimeDelta;
			if (portraitListUpdateTimeout <= 0f)
			{
				portraitListUpdateTimeout = 0.1f;
				// The scaled value is truncated toward zero by the int cast and multiplied by 0.2,
				// so the texture offset always falls on a 0.2 step.
				_upperPortraitList.uvRect = new Rect(0.2f * (int)(Util.Range(-1f, 1f) * 5f), 0.2f * (int)(Util.Range(-1f, 1f) * 5f), 1f, 1f);
				_upperSelector.transform.localPosition = _initialSelectorPosition;
				// Shifts the selector from its recorded start by 0 to 4 cells of 80 units right
				// and 0 to 4 cells down. The shifts never accumulate, because the position was
				// reset on the line above.
				_upperSelector.transform.localPosition += new Vector3(UnityEngine.Random.Range(0, 5) * 80, UnityEngine.Random.Range(0, 5) * -80, 0f);
			}
			yield return wait;
		}
		_upperSelector.gameObject.SetActive(false);
		_upperPortraitList.gameObject.SetActive(false);
		_titleLabel.gameObject.SetActive(false);
		_titleLine.gameObject.SetActive(false);
		float unrollTimeLeft = 0.33f;
		float unrollStartHeight = _initialBackgroundHeight;
		float unrollTargetHeight = 575f;
		float unrollStartHeightUpper = _initialUpperBackgroundHeight;
		float unrollTargetHeightUpper = 105f;
		// The lerp factor is the elapsed fraction of 0.33 s; for example, with 0.165 s left both
		// heights are halfway. Mathf.Lerp clamps the factor to 1 when the last step overshoots
		// below zero.
		while (unrollTimeLeft >= 0f)
		{
			unrollTimeLeft -= TimeControl.realTimeDelta;
			UIUtil.SetHeight(_background, Mathf.Lerp(unrollStartHeight, unrollTargetHeight, 1f - unrollTimeLeft / 0.33f));
			UIUtil.SetHeight(_upperBackground, Mathf.Lerp(unrollStartHeightUpper, unrollTargetHeightUpper, 1f - unrollTimeLeft / 0.33f));
			yield return wait;
		}
		UIUtil.SetHeight(_background, unrollTargetHeight);
		UIUtil.SetHeight(_upperBackground, unrollTargetHeightUpper);
		_titleAnchor.offset = new Vector3(0f, 75f);
		_titleLabel.gameObject.SetActive(true);
		_titleLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("WANTED");
		_titleLabel.color = Color.red;
		_nameLabel.gameObject.SetActive(true);
		_textLabel.gameObject.SetActive(true);
		_portrait.gameObject.SetActive(true);
		_portraitBG.gameObject.SetActive(true);
		_line.gameObject.SetActive(true);
		float wantedTimeLeft = 5f;
		// 10π over 5 s is 2π rad/s, so the red title blinks once per second, five times before the
		// coroutine ends.
		float wantedAlphaAnimScale = (float)Math.PI * 10f / wantedTimeLeft;
		while (wantedTimeLeft >= 0f)
		{
			wantedTimeLeft -= TimeControl.realTimeDelta;
			_titleLabel.alpha = (1f + Mathf.Cos(TimeControl.realTime * wantedAlphaAnimScale)) / 2f;
			yield return wait;
		}
	}
}
