/*
 * Popup shown when energy runs out, built on InfoPopup's title, label and two-button layout.
 * OnActivate fills in the texts, adds a countdown label and a purchase button plus a close button.
 * Update refreshes the countdown and the purchase price on a throttled schedule, and closes the
 * popup once energy is full. A purchase spends hard currency priced from the time still left, or
 * opens the bank popup when the player cannot pay.
 */
using Zenmetor.SoundManager;
using System;
using UnityEngine;

public class NotEnoughEnergyPopup : InfoPopup
{
	private UILabel _infoLabel;

	private UILabel _timeLabel;

	private UIMainButton _purchaseButton;

	public static NotEnoughEnergyPopup Open()
	{
		return NUIWindow.Open<NotEnoughEnergyPopup>();
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_no_energy"), Singleton<HdLocalizationManager>.Instance.Localize("loc_energy_restore"));
		SetTitleColor(new Color(1f, 0f, 0f));
		_timeLabel = AttachLabel(100f);
		_timeLabel.transform.localPosition = new Vector3(160f, 20f, -5f);
		// This first label uses energyRefillHard. Update replaces it with a price based on the
		// time left once it first gets past its throttle.
		string text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_restore_x", UIUtil.FormatHcCurrencyString(Main.Instance.Data.common.energyRefillHard, true));
		_purchaseButton = AddButton(text, UIMainButton.Style.Positive, OnButtonClick, false);
		AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_close"), UIMainButton.Style.Negative, Close, false);
		if (_button1 != null)
		{
			UIUtil.SetFontSize(_button1.label1, 40f);
		}
		if (_button2 != null)
		{
			UIUtil.SetFontSize(_button2.label1, 40f);
		}
	}

	private void OnButtonClick()
	{
		ISoundEffect effect = SoundManager.Instance.GetEffect("generic_button_tap");
		if (effect != null)
		{
			effect.Play();
			effect.Dispose();
		}
		StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
		float num = stats.MinutesLeftTillMaxEnergy();
		// The charge is worked out again at click time from the seconds left. For example, 30
		// minutes left gives 1800 seconds for GetInstantHCforTime.
		int instantHCforTime = HdUtils.GetInstantHCforTime(TimeSpan.FromMinutes(num).TotalSeconds);
		if (stats.IsEnoughMoney("hard", instantHCforTime))
		{
			stats.SpendMoney("hard", instantHCforTime, "EnergyRefill", "Consumable");
			stats.FulfillEnergy();
			Close();
		}
		else
		{
			BankPopup.Open(0);
		}
	}

	private void Update()
	{
		// The rest of Update runs only when Util.DoRarely returns true for this key and the
		// interval 1.
		if (!Util.DoRarely(this, "energy_time_update", 1f))
		{
			return;
		}
		StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
		float num = stats.MinutesLeftTillMaxEnergy();
		if (num <= 0f)
		{
			Close();
			return;
		}
		// Turns the duration into a DateTime so it can be formatted as hours:minutes:seconds. For
		// example, 90.5 minutes gives "1:30:30". A day part is not shown by this format.
		string text = new DateTime(TimeSpan.FromMinutes(num).Ticks).ToString("H:mm:ss");
		string text2 = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_restore_x", UIUtil.FormatHcCurrencyString(HdUtils.GetInstantHCforTime(TimeSpan.FromMinutes(num).TotalSeconds), true));
		_purchaseButton.SetText(text2);
		_timeLabel.text = text;
	}
}
