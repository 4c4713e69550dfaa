/*
 * Lets the player add 0 up to the node's optional RP price to a breakthrough attempt. A 0..1
 * progress value sets both the RP spent and a success chance lerped from the node's minimum to its
 * maximum. The slider and the plus and minus buttons, whether tapped or held, all move the slider
 * value, and SetProgress updates the labels. OnAttempt checks both currencies, rolls the chance,
 * spends the money, records the attempt and has the plate play success or failure before closing.
 * Init must supply the plate first.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChanceUpgradePopup : NUIPopup
{
	private UIPopupTitle _title;

	private UISimpleButton _minusButton;

	private UISimpleButton _plusButton;

	private UILabel _rpLabel;

	private UILabel _leftBarLabel;

	private UILabel _descrLabel;

	private UIAnimationTypingText _animDescrLabel;

	private UILabel _formulaLabel;

	private UIMainButton _attemptButton;

	private UISimpleSlider _slider;

	private UIBaseButton _closeButton;

	private UpgradeTreeNodePlate _plate;

	private float _progress;

	private float _changeSpeed;

	/// <summary>
	/// -1 for both bounds forces the first SetProgressTextDescription call to build its cached
	/// band.
	/// </summary>
	private float _minValue = -1f;

	private float _maxValue = -1f;

	public int maxOptionalPrice => _plate.node.optionalPrice;

	/// <summary>
	/// Slightly more than one RP per step, so a press moves the rounded price by one. For example,
	/// with a price of 50 the step is 0.0202, and from 0 one press gives 0.0202 × 50 = 1.01, which
	/// rounds to 1.
	/// </summary>
	public float progressStep => 1.01f / (float)_plate.node.optionalPrice;

	/// <summary>
	/// For example, a price of 50 at progress 0.5 gives 25 RP.
	/// </summary>
	public int optionalPrice => Mathf.RoundToInt(Mathf.Lerp(0f, _plate.node.optionalPrice, _progress));

	public bool isRPAffectSuccessChance
	{
		get;
		set;
	}

	public static ChanceUpgradePopup Open()
	{
		return Open<ChanceUpgradePopup>();
	}

	private void Awake()
	{
		GetComponent(ref _title, "PopupTitle");
		GetComponent(ref _minusButton, "CenterBlock/MinusButton");
		GetComponent(ref _plusButton, "CenterBlock/PlusButton");
		GetComponent(ref _rpLabel, "CenterBlock/RpLabel");
		GetComponent(ref _descrLabel, "CenterBlock/DescLabel");
		GetComponent(ref _slider, "BarBlock/Slider");
		GetComponent(ref _leftBarLabel, "BarBlock/LeftLabel");
		GetComponent(ref _formulaLabel, "CostBlock/FormulaLabel");
		GetComponent(ref _attemptButton, "AttemptButton");
		GetComponent(ref _closeButton, "CloseButton");
		_plusButton.SetText("+");
		_minusButton.SetText("-");
		_attemptButton.onClick += OnAttempt;
		_closeButton.onClick += Close;
		_descrLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_chance_success_title");
		_animDescrLabel = Util.GetOrAddComponent<UIAnimationTypingText>(_descrLabel.gameObject);
		_animDescrLabel.destroyOnFinish = false;
		_animDescrLabel.Setup(0f, 0.4f, Interpolators.EasingType.Linear);
	}

	private void Start()
	{
		_title.SetText(Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_chance_success_message", UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + UIUtil.ToNGUIString(Color.white)), 35);
		_minusButton.background.color = Main.Instance.Nui.colors.mainButtonNegative;
		_plusButton.background.color = Main.Instance.Nui.colors.mainButtonPositive;
		_attemptButton.SetWidth(440f);
		_attemptButton.SetStyle(UIMainButton.Style.Positive);
		_attemptButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_attempt"));
		_slider.onValueChanged += delegate(float v)
		{
			SetProgress(v);
		};
		_plusButton.onClick += delegate
		{
			_slider.progressValue = _progress + progressStep;
		};
		_minusButton.onClick += delegate
		{
			_slider.progressValue = _progress - progressStep;
		};
	}

	private void Update()
	{
		// Holding a button builds speed at 0.1 per second, and movement starts only past 0.03,
		// after about 0.3 s, so a tap does not drift. Plus wins if both buttons are held, and
		// releasing resets the speed.
		if (_plusButton.isPressed)
		{
			_changeSpeed += Time.deltaTime * 0.1f;
		}
		else if (_minusButton.isPressed)
		{
			_changeSpeed -= Time.deltaTime * 0.1f;
		}
		else
		{
			_changeSpeed = 0f;
		}
		if (Mathf.Abs(_changeSpeed) > 0.03f)
		{
			_slider.progressValue = _progress + _changeSpeed * Time.deltaTime;
		}
	}

	public void Init(UpgradeTreeNodePlate plate)
	{
		_plate = plate;
		SetProgressForce(0f);
		isRPAffectSuccessChance = true;
		Main.Instance.Events.onGameFeatureAppeared.Invoke(Events.GameFeature.BreakthroughPopup);
		string key = "loc_low";
		float num = 200f;
		// Picks the state text of the lowest chance above the node's minimum. For example, a
		// minimum of 30 with chances 25, 50 and 75 picks 50's text; with none above, "loc_low"
		// stays.
		foreach (KeyValuePair<string, BreakthroughChancesText> item in Main.Instance.Data.breakthroughText)
		{
			BreakthroughChancesText value = item.Value;
			if ((float)_plate.node.successChanceMin < value.chance && num > value.chance)
			{
				key = value.stateTextId;
				num = value.chance;
			}
		}
		_leftBarLabel.text = Singleton<HdLocalizationManager>.Instance.Localize(key);
	}

	public void SetProgressForce(float progress)
	{
		_slider.progressValue = progress;
		SetProgress(progress);
	}

	public void SetProgress(float progress)
	{
		_progress = Mathf.Clamp01(progress);
		_rpLabel.text = UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + "\n" + optionalPrice;
		// The lerped chance, not the 0..1 progress, selects the description; the progress only
		// drives the colour.
		SetProgressTextDescription(Mathf.Lerp(_plate.node.successChanceMin, _plate.node.successChanceMax, _progress), _progress);
		_formulaLabel.text = $"{UIUtil.FormatCurrencyString(_plate.node.softCurrency, "soft", true)} + {UIUtil.FormatRpCurrencyString(optionalPrice, true)}";
	}

	private void OnAttempt()
	{
		StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
		if (!stats.IsEnoughRP(optionalPrice))
		{
			Main.Instance.Nui.ShowNotEnoughMoney("rp", optionalPrice);
			return;
		}
		if (!stats.IsEnoughMoney("soft", _plate.node.softCurrency))
		{
			Main.Instance.Nui.ShowNotEnoughMoney("soft", _plate.node.softCurrency);
			return;
		}
		float percent = Mathf.Lerp(_plate.node.successChanceMin, _plate.node.successChanceMax, _progress);
		UnityEngine.Debug.Log("Real chance:" + percent);
		// When isRPAffectSuccessChance is false, the attempt succeeds without a roll.
		bool flag = !isRPAffectSuccessChance || Util.Chance(percent);
		GameAnalytics.LogBreakthroughNodeOutcome("BT_" + _plate.entityId + "_" + _plate.node.nodeId, flag);
		stats.SpendMoney("rp", optionalPrice, _plate.entityId, "BT_" + _plate.entityId + "_" + _plate.node.nodeId);
		GameAnalytics.LogBreakthroughNodeOutcome("BT_" + _plate.entityId + "_" + _plate.node.nodeId, flag);
		stats.SpendMoney("soft", _plate.node.softCurrency, _plate.entityId, "BT_" + _plate.entityId + "_" + _plate.node.nodeId);
		UpgradesSave.Upgrade upgrade = Main.Instance.PlayerInfo.upgrades.GetUpgrade(_plate.entityId, _plate.node);
		// Creates the upgrade entry if none exists yet, so the attempt can be recorded on it.
		if (upgrade == null)
		{
			upgrade = Main.Instance.PlayerInfo.upgrades.InitUpgrade(_plate.entityId, _plate.node, false);
		}
		if (upgrade != null)
		{
			upgrade.Attempt();
		}
		if (flag)
		{
			_plate.FreeInstantUpgrade();
		}
		else
		{
			_plate.PlayUpgradeFail();
		}
		Close();
	}

	/// <summary>
	/// Caches the band (_minValue, _maxValue] that the chance falls in. It re-localizes and replays
	/// the typing animation only when the chance leaves that band, so dragging within one band
	/// leaves the text alone. Colours update on every call.
	/// </summary>
	public void SetProgressTextDescription(float progress, float colorProgress)
	{
		if (progress <= _minValue || progress > _maxValue)
		{
			string result = string.Empty;
			float num = 0f;
			_minValue = 0f;
			_maxValue = 200f;
			foreach (KeyValuePair<string, BreakthroughChancesText> item in Main.Instance.Data.breakthroughText)
			{
				BreakthroughChancesText value = item.Value;
				// Keeps the entry with the lowest chance above progress, and _minValue becomes the
				// chance of the entry enumerated just before it. For example, with 25, 50 and 75
				// in that order and progress 40, the band becomes 25 to 50 and 50's text is shown.
				if (progress < value.chance && _maxValue > value.chance)
				{
					_maxValue = value.chance;
					_minValue = num;
					result = value.textId;
				}
				num = value.chance;
			}
			_animDescrLabel.Stop();
			// If no entry lies above the chance, the band stays 0 to 200 and the default title
			// text is shown.
			_descrLabel.text = (string.IsNullOrEmpty(result) ? Singleton<HdLocalizationManager>.Instance.Localize("loc_chance_success_title") : Singleton<HdLocalizationManager>.Instance.Localize(result));
			_animDescrLabel.Play();
		}
		_descrLabel.color = Color.Lerp(Color.red, Color.green, colorProgress);
		_slider.SetColor(Color.Lerp(Color.red, Color.green, colorProgress));
	}
}
