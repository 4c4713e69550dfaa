/*
 * Fury-energy version of the out-of-energy popup, built on InfoPopup. OnActivate sets texts, a
 * countdown label, a purchase button and a close button. Update works out the minutes until fury
 * is full, refreshes the countdown and the shown price, and closes the popup when nothing is
 * missing. Buying charges the fixed furyRefillHard amount and refills fury, or opens the bank
 * popup if the player cannot pay.
 */
using System;
using Zenmetor.SoundManager;

public class NotEnoughFuryEnergyPopup : InfoPopup
{
	private UILabel _infoLabel;

	private UILabel _timeLabel;

	private UIMainButton _purchaseButton;

	public static NotEnoughFuryEnergyPopup Open()
	{
		return NUIWindow.Open<NotEnoughFuryEnergyPopup>();
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_insufficient_fury_energy"), Singleton<HdLocalizationManager>.Instance.Localize("loc_fury_restore"));
		SetTitleColor(new UnityEngine.Color(1f, 0f, 0f));
		_timeLabel = AttachLabel(100f);
		_timeLabel.transform.localPosition = new UnityEngine.Vector3(160f, -20f, -5f);
		string text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_restore_x", UIUtil.FormatHcCurrencyString(Main.Instance.Data.common.energyRefillHard, true));
		_purchaseButton = AddButton(text, UIMainButton.Style.Positive, OnButtonClick, false);
		AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_close"), UIMainButton.Style.Negative, delegate
		{
		}, true);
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
		StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
		// The check and the charge use the fixed furyRefillHard value, not the time-based price
		// shown on the button.
		if (stats.IsEnoughMoney("hard", Main.Instance.Data.common.furyRefillHard))
		{
			stats.SpendMoney("hard", Main.Instance.Data.common.furyRefillHard, "FuryRefill", "Consumable");
			stats.FulfillFuryEnergy();
			Close();
		}
		else
		{
			BankPopup.Open(0);
		}
	}

	private void Update()
	{
		// Skips the update entirely while Util.IsServerTimeAvailable is false, and otherwise only
		// runs when DoRarely allows it.
		if (!Util.IsServerTimeAvailable() || !Util.DoRarely(this, "energy_time_update", 1f))
		{
			return;
		}
		StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
		// Missing fury divided by the refill rate per minute. For example, max 100, current 40 and
		// rate 2 give 30 minutes.
		float num = (stats.maxFuryEnergy - stats.furyEnergy) / Main.Instance.Data.common.furyEnergyIncreasePerMin;
		if (num <= 0f)
		{
			Close();
			return;
		}
		string text = new DateTime(TimeSpan.FromMinutes(num).Ticks).ToString("H:mm:ss");
		string text2 = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_restore_x", UIUtil.FormatHcCurrencyString(HdUtils.GetInstantHCforTime(TimeSpan.FromMinutes(num).TotalSeconds), true));
		_purchaseButton.SetText(text2);
		_timeLabel.text = text;
	}
}
